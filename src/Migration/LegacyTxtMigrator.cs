/*
 * Copies the data in a folder of legacy .txt files into SQLite repositories, guarded by a stored
 * completion flag. MigrarAsync drives the whole run: it ensures the tables exist, checks the flag
 * and finds the folder. It then runs configuration, sorteos, restricciones and fondo movements
 * before the per-sorteo files, whose sorteo names come from dlts.txt plus the prefixes of the file
 * names. The private helpers report the files they handled through callbacks that raise
 * MigrarAsync's local counters. Read errors, and parse errors in the compra files, go to the
 * shared bitácora, whose entries travel back in every ResultadoMigracion.
 */
using Microsoft.Extensions.Logging;
using TiemposMaui.Data;
using TiemposMaui.Data.Entities;
using TiemposMaui.Data.Repositories;
using TiemposMaui.Services;

namespace TiemposMaui.Migration;

/// <summary>
/// Migración de datos desde los archivos .txt originales de la aplicación
/// Xamarin Forms hasta SQLite.
///
/// Estrategia:
///  1. Busca la carpeta legacy (env var LEGACY_TXT_DIR, AppDataDirectory o Documents).
///  2. Parsea cada archivo con <see cref="LegacyFileFormats"/> respetando el
///     formato posicional documentado por archivo.
///  3. Inserta en SQLite por lote (la migración corre solo tras CrearTablasAsync).
///  4. Registra la carpeta faltante, los archivos con errores y el total procesado.
///  5. Marca la clave de configuración "MigracionCompletada" para no volver a
///     correr. Si fuerza = true se re-ejecuta.
///
/// Las tablas duplican entradas al re-correr (no hay constraints únicos sobre
/// texto crudo). El flag evita esto en el caso normal.
/// </summary>
public sealed class LegacyTxtMigrator : ILegacyMigrator
{
    private readonly ITiemposDatabase _database;
    private readonly ISorteoRepository _sorteoRepo;
    private readonly ICompraRepository _compraRepo;
    private readonly IAcumuladoRepository _acumuladoRepo;
    private readonly IRestriccionRepository _restriccionRepo;
    private readonly IGanadorRepository _ganadorRepo;
    private readonly IMovimientoFondoRepository _fondoRepo;
    private readonly IConfiguracionRepository _configRepo;
    private readonly IConfiguracionService _configuracion;
    /// <summary>
    /// Accumulates warnings and errors over the run; its Entradas are returned in the result
    /// instead of unreadable files raising an exception.
    /// </summary>
    private readonly IBitacoraMigracion _bitacora;
    private readonly LegacyFileFormats _formatos;
    private readonly ILogger<LegacyTxtMigrator> _logger;

    public LegacyTxtMigrator(
        ITiemposDatabase database,
        ISorteoRepository sorteoRepo,
        ICompraRepository compraRepo,
        IAcumuladoRepository acumuladoRepo,
        IRestriccionRepository restriccionRepo,
        IGanadorRepository ganadorRepo,
        IMovimientoFondoRepository fondoRepo,
        IConfiguracionRepository configRepo,
        IConfiguracionService configuracion,
        IBitacoraMigracion bitacora,
        LegacyFileFormats formatos,
        ILogger<LegacyTxtMigrator> logger)
    {
        _database = database;
        _sorteoRepo = sorteoRepo;
        _compraRepo = compraRepo;
        _acumuladoRepo = acumuladoRepo;
        _restriccionRepo = restriccionRepo;
        _ganadorRepo = ganadorRepo;
        _fondoRepo = fondoRepo;
        _configRepo = configRepo;
        _configuracion = configuracion;
        _bitacora = bitacora;
        _formatos = formatos;
        _logger = logger;
    }

    /// <summary>
    /// The flag defaults to "False" when the key is absent. Only text that bool.TryParse reads as
    /// true, such as "True" in any casing, counts, so "1" or an unparsable value means the data is
    /// not yet migrated.
    /// </summary>
    public async Task<bool> YaSeMigroAsync()
    {
        var valor = await _configRepo.ObtenerAsync("MigracionCompletada", "False").ConfigureAwait(false);
        return bool.TryParse(valor, out var marcado) && marcado;
    }

    public async Task<ResultadoMigracion> MigrarAsync(bool forzar = false)
    {
        // Runs before the flag is read through the configuration repository and before any insert.
        await _database.CrearTablasAsync().ConfigureAwait(false);

        if (!forzar && await YaSeMigroAsync().ConfigureAwait(false))
        {
            return new ResultadoMigracion(YaCompletada: true, 0, 0, _bitacora.Entradas);
        }

        var carpeta = LocalizarCarpetaLegacy();
        if (carpeta is null)
        {
            _bitacora.Advertir("No se encontró carpeta legacy con archivos .txt; nada que migrar.");
            // With no folder the flag is still set, so a folder that appears later is only picked
            // up with forzar = true.
            await MarcarCompletadaAsync().ConfigureAwait(false);
            return new ResultadoMigracion(YaCompletada: false, 0, 0, _bitacora.Entradas);
        }

        // The top-level .txt listing is taken once and later supplies the prefixes from which
        // sorteo names are detected.
        var archivos = Directory.GetFiles(carpeta, "*.txt");
        int archivosProcesados = 0;
        int registrosInsertados = 0;

        // 1) Configuración (params.txt + auxiliares)
        registrosInsertados += await MigrarConfiguracionAsync(carpeta, archivos, () => archivosProcesados++).ConfigureAwait(false);

        // 2) Sorteos
        var nombresSorteo = await MigrarSorteosAsync(carpeta, () => archivosProcesados++).ConfigureAwait(false);
        // Adds the number of names parsed from dlts.txt, which includes the case where the
        // repository already held sorteos and none were inserted.
        registrosInsertados += nombresSorteo.Count;

        // 3) Restricciones (Retriccion.txt)
        registrosInsertados += await MigrarRestriccionesAsync(carpeta, () => archivosProcesados++).ConfigureAwait(false);

        // 4) Movimientos de fondo (amc.txt)
        registrosInsertados += await MigrarMovimientosFondoAsync(carpeta, () => archivosProcesados++).ConfigureAwait(false);

        // 5) Archivos por sorteo (lista, ganadores, ventas)
        var sorteosDetectados = DetectarSorteos(archivos, nombresSorteo);
        // HashSet order is unspecified, so sorteos are migrated in no fixed order; each sorteo's
        // file count is added through the Action<int> callback.
        foreach (var sorteo in sorteosDetectados)
        {
            registrosInsertados += await MigrarDatosDeSorteoAsync(carpeta, sorteo,
                n => archivosProcesados += n).ConfigureAwait(false);
        }

        // Reached only if no step threw. An exception from a repository, or from a parser not
        // wrapped by LeerYParsear, leaves MigrarAsync and the flag stays unset.
        await MarcarCompletadaAsync().ConfigureAwait(false);
        _logger.LogInformation(
            "Migración legacy completada: {Archivos} archivos, {Registros} registros.",
            archivosProcesados, registrosInsertados);

        return new ResultadoMigracion(YaCompletada: false, archivosProcesados, registrosInsertados, _bitacora.Entradas);
    }

    /// <summary>
    /// Returns the first candidate that exists and directly contains at least one .txt file,
    /// checking LEGACY_TXT_DIR, then the app data folder, then the personal documents folders. An
    /// enumeration error is logged and the next candidate is tried; null means no candidate
    /// qualified.
    /// </summary>
    private string? LocalizarCarpetaLegacy()
    {
        // 1) variable de entorno explícita
        var env = Environment.GetEnvironmentVariable("LEGACY_TXT_DIR");
        if (!string.IsNullOrEmpty(env) && Directory.Exists(env))
        {
            try { if (Directory.EnumerateFiles(env, "*.txt").Any()) return env; }
            catch (Exception ex) { _logger.LogWarning(ex, "Error al enumerar archivos txt en LEGACY_TXT_DIR: {Carpeta}", env); }
        }

        // 2) carpetas comunes en el dispositivo
        var candidatas = new List<string>();
        // If resolving AppDataDirectory throws, that candidate is simply left out.
        try { candidatas.Add(FileSystem.AppDataDirectory); } catch {}
        // SpecialFolder.Personal and MyDocuments are the same enum value, so the same path is
        // added twice and the second check repeats the first.
        candidatas.Add(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
        candidatas.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));

        foreach (var c in candidatas.Where(c => !string.IsNullOrEmpty(c) && Directory.Exists(c)))
        {
            try
            {
                if (Directory.EnumerateFiles(c, "*.txt").Any()) return c;
            }
            catch (Exception ex) { _logger.LogWarning(ex, "Error al enumerar archivos txt en la carpeta candidata: {Carpeta}", c); }
        }

        return null;
    }

    /// <summary>
    /// Each key/value pair parsed from the last non-blank line of params.txt is saved and counted,
    /// and the file counts once. The four auxiliary files each store their whole last line under a
    /// fixed key. For example, params.txt giving 4 pairs, plus existing nft.txt and acl.txt, gives
    /// 6 records and 3 files.
    /// </summary>
    private async Task<int> MigrarConfiguracionAsync(string carpeta, string[] archivos, Action procesado)
    {
        var insertados = 0;
        var paramsPath = Path.Combine(carpeta, "params.txt");
        var line = LeerUltimaLinea(paramsPath);
        // A missing, unreadable or all-blank params.txt gives null, so nothing is saved and the
        // file is not counted.
        if (line is not null)
        {
            var parametros = _formatos.ParsearParametros(line);
            foreach (var p in parametros)
            {
                await _configRepo.GuardarAsync(p.Clave, p.Valor).ConfigureAwait(false);
                insertados++;
            }
            procesado();
        }

        // Datos auxiliares con clave fija
        await CopiarConfigSiExisteAsync(carpeta, "paramBlue.txt", "MacImpresora",
            procesado, n => insertados += n).ConfigureAwait(false);
        await CopiarConfigSiExisteAsync(carpeta, "paramPass.txt", "PasswordAdmin",
            procesado, n => insertados += n).ConfigureAwait(false);
        await CopiarConfigSiExisteAsync(carpeta, "nft.txt", "NumeroFactura",
            procesado, n => insertados += n).ConfigureAwait(false);
        await CopiarConfigSiExisteAsync(carpeta, "acl.txt", "AcumuladoFondo",
            procesado, n => insertados += n).ConfigureAwait(false);

        return insertados;
    }

    /// <summary>
    /// The record count comes back through a callback because async methods cannot take ref
    /// parameters. A missing, unreadable or blank file writes nothing and counts neither a file nor
    /// a record.
    /// </summary>
    private async Task CopiarConfigSiExisteAsync(string carpeta, string archivo, string clave,
        Action procesado, Action<int> sumar)
    {
        var linea = LeerUltimaLinea(Path.Combine(carpeta, archivo));
        if (linea is null) return;

        await _configRepo.GuardarAsync(clave, linea).ConfigureAwait(false);
        sumar(1);
        procesado();
    }

    /// <summary>
    /// Sorteos are inserted only while the repository is empty, but the parsed names are returned
    /// either way, so their per-sorteo files still migrate. The file counts as processed even when
    /// nothing was inserted.
    /// </summary>
    private async Task<List<string>> MigrarSorteosAsync(string carpeta, Action procesado)
    {
        var path = Path.Combine(carpeta, "dlts.txt");
        if (!File.Exists(path))
        {
            return [];
        }

        var sorteos = _formatos.ParsearSorteos(LeerLineas(path));
        if (sorteos.Count > 0 && !await _sorteoRepo.ExisteAlgunoAsync().ConfigureAwait(false))
        {
            foreach (var s in sorteos)
            {
                // EsJuega3 is derived from the name, e.g. "Parley Noche" or "PARLEY" gives true
                // and "Tica" gives false.
                s.EsJuega3 = s.Nombre.Contains("Parley", StringComparison.OrdinalIgnoreCase);
            }
            await _sorteoRepo.AgregarRangoAsync(sorteos).ConfigureAwait(false);
        }
        procesado();
        return sorteos.Select(s => s.Nombre).ToList();
    }

    /// <summary>
    /// Returns the number of parsed restricciones, which is 0 for a missing file; a file that is
    /// present is counted even when it parses to nothing.
    /// </summary>
    private async Task<int> MigrarRestriccionesAsync(string carpeta, Action procesado)
    {
        var path = Path.Combine(carpeta, "Retriccion.txt");
        if (!File.Exists(path)) return 0;

        var restricciones = _formatos.ParsearRestricciones(LeerLineas(path));
        await _restriccionRepo.GuardarTodasAsync(restricciones).ConfigureAwait(false);
        procesado();
        return restricciones.Count;
    }

    private async Task<int> MigrarMovimientosFondoAsync(string carpeta, Action procesado)
    {
        var path = Path.Combine(carpeta, "amc.txt");
        if (!File.Exists(path)) return 0;

        var movimientos = _formatos.ParsearMovimientosFondo(LeerLineas(path));
        // The insert is skipped for an empty list, but the file still counts as processed.
        if (movimientos.Count > 0)
        {
            await _fondoRepo.AgregarRangoAsync(movimientos).ConfigureAwait(false);
        }
        procesado();
        return movimientos.Count;
    }

    /// <summary>
    /// Migra compras, anulados, parley, reventados, lista, ganadores de un sorteo.
    /// </summary>
    private async Task<int> MigrarDatosDeSorteoAsync(string carpeta, string sorteo, Action<int> sumarArchivos)
    {
        // All four compra files of the sorteo are gathered into one list and inserted in a single
        // AgregarRangoAsync call. A file that fails to parse is logged and contributes nothing,
        // while the others are still inserted. For sorteo "Tica" the files read are
        // Tica_Compras.txt, Tica_Anulados.txt, Tica_ComprasParley.txt and Tica_CompReventados.txt.
        var insertados = 0;

        // Compras normales = archivo principal + Anulados + ComprasParley + CompReventados
        var compras = new List<CompraEntity>();
        compras.AddRange(LeerYParsear(carpeta, $"{sorteo}_Compras.txt",
            l => _formatos.ParsearCompras(l, sorteo), sumarArchivos));
        compras.AddRange(LeerYParsear(carpeta, $"{sorteo}_Anulados.txt",
            l => _formatos.ParsearAnulados(l, sorteo), sumarArchivos));
        compras.AddRange(LeerYParsear(carpeta, $"{sorteo}_ComprasParley.txt",
            l => _formatos.ParsearComprasParley(l, sorteo), sumarArchivos));
        compras.AddRange(LeerYParsear(carpeta, $"{sorteo}_CompReventados.txt",
            l => _formatos.ParsearCompReventados(l, sorteo), sumarArchivos));

        if (compras.Count > 0)
        {
            await _compraRepo.AgregarRangoAsync(compras).ConfigureAwait(false);
            insertados += compras.Count;
        }

        // Lista normal y reventados
        insertados += await MigrarListaAsync(carpeta, $"{sorteo}_Lista.txt", sorteo, esReventado: false, sumarArchivos).ConfigureAwait(false);
        // The reventado list takes the same path with esReventado true, which is passed to both
        // the parser and GuardarListaAsync.
        insertados += await MigrarListaAsync(carpeta, $"{sorteo}_ListReventados.txt", sorteo, esReventado: true, sumarArchivos).ConfigureAwait(false);

        // Ganadores + historial de números
        insertados += await MigrarGanadoresAsync(carpeta, sorteo, sumarArchivos).ConfigureAwait(false);

        return insertados;
    }

    /// <summary>
    /// Exceptions from ParsearLista are not caught here, unlike the compra files read through
    /// LeerYParsear, so they reach MigrarAsync. A file that is present is counted even when its
    /// list is empty.
    /// </summary>
    private async Task<int> MigrarListaAsync(string carpeta, string archivo, string sorteo, bool esReventado, Action<int> sumarArchivos)
    {
        var path = Path.Combine(carpeta, archivo);
        if (!File.Exists(path)) return 0;

        var lista = _formatos.ParsearLista(LeerLineas(path), sorteo, esReventado);
        if (lista.Count > 0)
        {
            await _acumuladoRepo.GuardarListaAsync(sorteo, esReventado, lista,
                borrarTodoSorteo: false, borrarTambienLista: false, borrarTambienReventados: false).ConfigureAwait(false);
        }
        sumarArchivos(1);
        return lista.Count;
    }

    /// <summary>
    /// Either file alone is enough. The tickets file contributes all its lines and the numbers file
    /// only its last non-blank line. Each existing file adds one to the file count, so both present
    /// give 2.
    /// </summary>
    private async Task<int> MigrarGanadoresAsync(string carpeta, string sorteo, Action<int> sumarArchivos)
    {
        var rutaTickets = Path.Combine(carpeta, $"{sorteo}_Ganadores.txt");
        var rutaNumeros = Path.Combine(carpeta, $"{sorteo}_GanadoresNumeros.txt");

        if (!File.Exists(rutaTickets) && !File.Exists(rutaNumeros)) return 0;

        var lineasTickets = File.Exists(rutaTickets) ? LeerLineas(rutaTickets) : [];
        var lineaNumeros = File.Exists(rutaNumeros) ? LeerUltimaLinea(rutaNumeros) : null;

        var ganadores = _formatos.ParsearGanadores(lineasTickets, lineaNumeros, sorteo);
        if (ganadores.Count > 0)
        {
            await _ganadorRepo.GuardarGanadoresAsync(sorteo, ganadores).ConfigureAwait(false);
        }
        sumarArchivos(File.Exists(rutaTickets) ? 1 : 0);
        sumarArchivos(File.Exists(rutaNumeros) ? 1 : 0);
        return ganadores.Count;
    }

    /// <summary>
    /// Detecta los nombres de sorteo a partir de los prefijos de los archivos encontrados.
    /// Combina con la lista inicial de dlts.txt para cubrir sorteos sin archivos derivados.
    /// </summary>
    private static HashSet<string> DetectarSorteos(string[] archivos, List<string> nombresDeDlts)
    {
        // A file name ending in one of these suffixes contributes the text before it, e.g.
        // "Tica_ComprasParley.txt" gives "Tica". The check ignores case, and no suffix is a tail
        // of another, so the break only skips needless comparisons.
        var sufijos = new[]
        {
            "_Compras.txt",
            "_Anulados.txt",
            "_ComprasParley.txt",
            "_CompReventados.txt",
            "_Lista.txt",
            "_ListReventados.txt",
            "_Ganadores.txt",
            "_GanadoresNumeros.txt"
        };

        // Names from dlts.txt go in first and the set ignores case, so "tica_Lista.txt" next to a
        // dlts name "Tica" adds nothing and the dlts spelling is kept.
        var set = new HashSet<string>(nombresDeDlts, StringComparer.OrdinalIgnoreCase);
        foreach (var archivo in archivos)
        {
            var nombre = Path.GetFileName(archivo);
            foreach (var sufijo in sufijos)
            {
                if (nombre.EndsWith(sufijo, StringComparison.OrdinalIgnoreCase))
                {
                    set.Add(nombre[..^sufijo.Length]);
                    break;
                }
            }
        }
        return set;
    }

    /// <summary>
    /// Returns an empty list for a missing file without counting it. An unreadable file still
    /// counts, because LeerLineas hands the parser an empty array instead of throwing; only a
    /// parser exception is logged and leaves the file uncounted.
    /// </summary>
    private List<T> LeerYParsear<T>(string carpeta, string archivo, Func<IEnumerable<string>, List<T>> parser, Action<int> sumarArchivos)
    {
        var path = Path.Combine(carpeta, archivo);
        if (!File.Exists(path)) return [];

        try
        {
            var lineas = LeerLineas(path);
            var entidades = parser(lineas);
            sumarArchivos(1);
            return entidades;
        }
        catch (Exception ex)
        {
            _bitacora.Error($"Fallo al procesar '{archivo}'.", ex);
            return [];
        }
    }

    /// <summary>
    /// Stores bool.TrueString, "True", which YaSeMigroAsync parses back as true.
    /// </summary>
    private async Task MarcarCompletadaAsync()
    {
        await _configRepo.GuardarAsync("MigracionCompletada", bool.TrueString).ConfigureAwait(false);
    }

    /// <summary>
    /// Callers check File.Exists first; the whole file is loaded at once with File.ReadAllLines'
    /// default UTF-8 decoding.
    /// </summary>
    private IReadOnlyList<string> LeerLineas(string ruta)
    {
        try
        {
            return File.ReadAllLines(ruta);
        }
        catch (Exception ex)
        {
            // A read error is logged and the file read as empty. The migration is still marked
            // completed, since running it again would insert the files already read a second time.
            _bitacora.Error($"No se pudo leer '{Path.GetFileName(ruta)}'.", ex);
            return Array.Empty<string>();
        }
    }

    /// <summary>
    /// Returns the last line that is not blank, trimmed, e.g. "A", "B  " and "" give "B". It
    /// returns null for a missing file, a file of only blank lines, or a read error, which is
    /// logged.
    /// </summary>
    private string? LeerUltimaLinea(string ruta)
    {
        if (!File.Exists(ruta)) return null;
        try
        {
            return File.ReadAllLines(ruta).LastOrDefault(l => !string.IsNullOrWhiteSpace(l))?.Trim();
        }
        catch (Exception ex)
        {
            _bitacora.Error($"No se pudo leer '{Path.GetFileName(ruta)}'.", ex);
            return null;
        }
    }
}
