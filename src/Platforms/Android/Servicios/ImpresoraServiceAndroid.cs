#if ANDROID
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Android.Bluetooth;
using TiemposMaui.Services;
using Microsoft.Extensions.Logging;
using Android.Graphics;

namespace TiemposMaui.Platforms.Android.Servicios
{
    using System.Threading.Tasks;

    public sealed class ImpresoraServiceAndroid : IImpresoraService
    {
        private const string UuidSpp = "00001101-0000-1000-8000-00805f9b34fb";

        private static readonly byte[] EscInit = { 0x1B, 0x40 };
        private static readonly byte[] AlimentarPapel = { 0x0A, 0x0A, 0x0A };

        private readonly ILogger<ImpresoraServiceAndroid> _logger;
        private readonly IConfiguracionService _configuracion;
        private readonly ISessionState _sesion;

        public ImpresoraServiceAndroid(ILogger<ImpresoraServiceAndroid> logger, IConfiguracionService configuracion, ISessionState sesion)
        {
            _logger = logger;
            _configuracion = configuracion;
            _sesion = sesion;
        }

        public Task<bool> EstaDisponibleAsync()
        {
            var adapter = BluetoothAdapter.DefaultAdapter;
            return Task.FromResult(adapter != null && adapter.IsEnabled);
        }

        public async Task<bool> ImprimirAsync(string textoTicket, string macImpresora)
        {
            if (!_sesion.ProgramaActivo)
            {
                _logger.LogWarning("Intento de impresión denegado: la sesión expiró o el acceso está inactivo.");
                return false;
            }

            if (string.IsNullOrWhiteSpace(macImpresora))
            {
                _logger.LogWarning("No se configuró la MAC de la impresora; no se puede imprimir.");
                return false;
            }

            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter == null || !adapter.IsEnabled)
            {
                _logger.LogWarning("Bluetooth no disponible o deshabilitado.");
                return false;
            }

            // Preparar la imagen del logo si existe y está configurada
            var logoPath = await _configuracion.ObtenerValorAsync("LogoFacturaPath", "").ConfigureAwait(false);
            byte[]? logoBytes = null;
            if (!string.IsNullOrEmpty(logoPath) && File.Exists(logoPath))
            {
                try
                {
                    logoBytes = GenerarEscPosImagen(logoPath);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Error al generar bytes de la imagen del logo.");
                }
            }

            BluetoothSocket? socket = null;
            Stream? output = null;
            bool usandoFallback = true;

            try
            {
                var device = adapter.GetRemoteDevice(macImpresora);
                if (device == null)
                    throw new InvalidOperationException($"No se encontró el dispositivo {macImpresora}.");

                try
                {
                    if (adapter.IsDiscovering)
                        adapter.CancelDiscovery();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "No se pudo cancelar el descubrimiento de Bluetooth.");
                }

                var uuid = Java.Util.UUID.FromString(UuidSpp);

                _logger.LogInformation("Intentando conectar usando socket RFCOMM standard UUID...");
                try
                {
                    socket = device.CreateRfcommSocketToServiceRecord(uuid);
                    if (socket != null)
                    {
                        usandoFallback = !await IntentarConectarConTimeoutAsync(socket, 5000).ConfigureAwait(false);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "Fallo al crear o conectar socket standard UUID.");
                    usandoFallback = true;
                }

                if (usandoFallback)
                {
                    if (socket != null)
                    {
                        try { socket.Close(); } catch { /* Ignorar error al cerrar socket en fallback */ }
                        try { socket.Dispose(); } catch { /* Ignorar error al disponer socket en fallback */ }
                        socket = null;
                    }

                    _logger.LogInformation("Intentando fallback por reflexión en canal RFCOMM 1...");
                    try
                    {
                        var method = device.Class.GetMethod("createRfcommSocket", new Java.Lang.Class[] { Java.Lang.Class.FromType(typeof(int)) });
                        socket = (BluetoothSocket)method.Invoke(device, new Java.Lang.Object[] { 1 });
                        if (socket != null)
                        {
                            usandoFallback = !await IntentarConectarConTimeoutAsync(socket, 5000).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Fallo total al crear o conectar socket por reflexión en canal 1.");
                        usandoFallback = true;
                    }
                }

                if (usandoFallback)
                {
                    _logger.LogError("No se pudo conectar a la impresora {Mac} por ningún método.", macImpresora);
                    return false;
                }

                output = socket!.OutputStream;
                if (output == null)
                    throw new InvalidOperationException("El socket no expone flujo de salida.");

                // Inicializar impresora
                await output.WriteAsync(EscInit, 0, EscInit.Length).ConfigureAwait(false);

                // Enviar logo si existe
                if (logoBytes != null && logoBytes.Length > 0)
                {
                    // Alinear al centro para el logo (ESC a 1)
                    byte[] centerCmd = { 0x1B, 0x61, 1 };
                    await output.WriteAsync(centerCmd, 0, centerCmd.Length).ConfigureAwait(false);

                    await output.WriteAsync(logoBytes, 0, logoBytes.Length).ConfigureAwait(false);

                    // Restaurar alineación a izquierda (ESC a 0)
                    byte[] leftCmd = { 0x1B, 0x61, 0 };
                    await output.WriteAsync(leftCmd, 0, leftCmd.Length).ConfigureAwait(false);

                    // Pequeño avance de línea antes del texto
                    byte[] feed = Encoding.UTF8.GetBytes("\n");
                    await output.WriteAsync(feed, 0, feed.Length).ConfigureAwait(false);
                }

                // Imprimir texto
                var bytes = Encoding.GetEncoding("ISO-8859-1").GetBytes(textoTicket + "\n");
                await output.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);

                // Alimentar papel
                await output.WriteAsync(AlimentarPapel, 0, AlimentarPapel.Length).ConfigureAwait(false);

                await output.FlushAsync().ConfigureAwait(false);
                await Task.Delay(500).ConfigureAwait(false);

                return true;
            }
            catch (Java.IO.IOException ex)
            {
                _logger.LogError(ex, "Error de E/S Bluetooth al imprimir en {Mac}.", macImpresora);
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error inesperado al imprimir en {Mac}.", macImpresora);
                return false;
            }
            finally
            {
                try
                {
                    output?.Close();
                    output?.Dispose();
                }
                catch { /* Ignorar error al cerrar stream de salida */ }

                try
                {
                    socket?.Close();
                    socket?.Dispose();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning(ex, "No se pudo cerrar el socket Bluetooth.");
                }
            }
        }

        private byte[] GenerarEscPosImagen(string path)
        {
            // Usar decodificación optimizada del sistema
            using var original = BitmapFactory.DecodeFile(path);
            if (original == null) return Array.Empty<byte>();

            // Ajustar tamaño (192 pixeles de ancho)
            int targetWidth = 192;
            int targetHeight = (int)Math.Round((double)original.Height * targetWidth / original.Width);

            // El ancho REAL debe ser un múltiplo de 8 obligado para el byte máscara ESC/POS GS v 0
            targetWidth = (targetWidth / 8) * 8;

            using var scaled = Bitmap.CreateScaledBitmap(original, targetWidth, targetHeight, true);
            if (scaled == null) return Array.Empty<byte>();

            int bytesPerLine = targetWidth / 8;
            
            // GS v 0 m xL xH yL yH d1...dk
            byte[] imageBytes = new byte[8 + bytesPerLine * targetHeight];
            imageBytes[0] = 0x1D;
            imageBytes[1] = 0x76;
            imageBytes[2] = 0x30;
            imageBytes[3] = 0x00; // Normal mode
            
            imageBytes[4] = (byte)(bytesPerLine % 256);
            imageBytes[5] = (byte)(bytesPerLine / 256);
            imageBytes[6] = (byte)(targetHeight % 256);
            imageBytes[7] = (byte)(targetHeight / 256);

            int offset = 8;

            // Recorrer pixel por pixel
            for (int y = 0; y < targetHeight; y++)
            {
                for (int xByte = 0; xByte < bytesPerLine; xByte++)
                {
                    byte accumulatedByte = 0;

                    for (int bit = 0; bit < 8; bit++)
                    {
                        int px = xByte * 8 + bit;
                        int pixelColor = scaled.GetPixel(px, y);

                        // Extraer componentes de color de Android Color.Argb format
                        int alpha = (pixelColor >> 24) & 0xFF;
                        int red = (pixelColor >> 16) & 0xFF;
                        int green = (pixelColor >> 8) & 0xFF;
                        int blue = pixelColor & 0xFF;

                        // Umbralizado binario (Blanco vs Negro)
                        bool blackPixel = false;
                        if (alpha > 50)
                        {
                            int luminance = (int)(0.299 * red + 0.587 * green + 0.114 * blue);
                            blackPixel = luminance < 128;
                        }

                        if (blackPixel)
                        {
                            accumulatedByte |= (byte)(0x80 >> bit);
                        }
                    }

                    imageBytes[offset++] = accumulatedByte;
                }
            }

            return imageBytes;
        }

        private async Task<bool> IntentarConectarConTimeoutAsync(BluetoothSocket socket, int timeoutMs)
        {
            try
            {
                var connectTask = socket.ConnectAsync();
                var delayTask = Task.Delay(timeoutMs);

                var completedTask = await Task.WhenAny(connectTask, delayTask).ConfigureAwait(false);
                if (completedTask == delayTask)
                {
                    _logger.LogWarning("Timeout de {Timeout}ms alcanzado en ConnectAsync.", timeoutMs);
                    try { socket.Close(); } catch { /* Ignorar error al cerrar socket */ }
                    return false;
                }

                // Propagar excepciones en caso de que ConnectAsync falle rápido
                await connectTask.ConfigureAwait(false);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Error al intentar ConnectAsync.");
                try { socket.Close(); } catch { /* Ignorar error al cerrar socket en catch */ }
                return false;
            }
        }

        public Task<List<(string Nombre, string Direccion)>> ObtenerDispositivosVinculadosAsync()
        {
            var result = new List<(string Nombre, string Direccion)>();
            var adapter = BluetoothAdapter.DefaultAdapter;
            if (adapter != null && adapter.IsEnabled)
            {
                var bondedDevices = adapter.BondedDevices;
                if (bondedDevices != null)
                {
                    foreach (var device in bondedDevices)
                    {
                        var name = device.Name ?? "Dispositivo Desconocido";
                        var mac = device.Address ?? string.Empty;
                        if (!string.IsNullOrEmpty(mac))
                        {
                            result.Add((name, mac));
                        }
                    }
                }
            }
            return Task.FromResult(result);
        }
    }
}
#endif
