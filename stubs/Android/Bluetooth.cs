// Stands in for Mono.Android's Android.Bluetooth: the paired printers are AndroidEntorno.Impresoras, each one a file.
using Android.Runtime;

namespace Android.Bluetooth;

public sealed class BluetoothAdapter : Java.Lang.Object
{
    public static BluetoothAdapter? DefaultAdapter { get; } = new();

    /// <summary>
    /// Always true in this stub, while Android reports whether the adapter is actually turned on.
    /// </summary>
    public bool IsEnabled => true;
    public bool IsDiscovering => false;

    public bool CancelDiscovery() => true;

    public ICollection<BluetoothDevice>? BondedDevices =>
        AndroidEntorno.Impresoras.Select(i => new BluetoothDevice(i.Mac, i.Nombre)).ToList();

    /// <summary>
    /// Accepts any address, null included, unlike Android, which throws for an invalid address.
    /// </summary>
    public BluetoothDevice? GetRemoteDevice(string? address) =>
        new(address ?? "", AndroidEntorno.Impresoras.FirstOrDefault(i => Igual(i.Mac, address)).Nombre);

    internal static bool Vinculada(string mac) => AndroidEntorno.Impresoras.Any(i => Igual(i.Mac, mac));

    static bool Igual(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
}

public sealed class BluetoothDevice(string address, string? name) : Java.Lang.Object
{
    public string? Address => address;
    public string? Name => name;

    public BluetoothSocket? CreateRfcommSocketToServiceRecord(Java.Util.UUID? uuid) => new(address);

    // Hidden in Android's SDK; reached by reflection as "createRfcommSocket".
    internal BluetoothSocket CreateRfcommSocket(int channel) => new(address);
}

public sealed class BluetoothSocket(string address) : Java.Lang.Object
{
    Stream? _salida;

    public Stream? OutputStream => _salida ?? throw new Java.IO.IOException("socket not connected");

    public Task ConnectAsync()
    {
        if (!BluetoothAdapter.Vinculada(address))
            return Task.FromException(new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1"));
        _salida ??= new FileStream(Path.Combine(AndroidEntorno.Carpeta(), $"impresora-{address.ToUpperInvariant().Replace(':', '_')}.bin"), FileMode.Append);
        return Task.CompletedTask;
    }

    public void Close() => _salida?.Dispose();

    public override void Dispose() => Close();
}
