// Stands in for Mono.Android's Java.Lang, Java.Lang.Reflect, Java.IO and Java.Util.
using System.Reflection;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class => new(GetType());

        public static implicit operator Object(int valor) => new Integer(valor);

        public virtual void Dispose() { }
    }

    public sealed class Integer(int valor) : Object
    {
        internal int Valor => valor;
    }

    public sealed class Class(Type tipo) : Object
    {
        internal Type Tipo => tipo;

        public static Class FromType(Type type) => new(type);

        /// <summary>Java's getMethod: "createRfcommSocket" finds the .NET method CreateRfcommSocket, hidden ones too.</summary>
        public Reflect.Method GetMethod(string name, params Class[]? parameterTypes) =>
            new(tipo.GetMethod(char.ToUpperInvariant(name[0]) + name[1..], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    (parameterTypes ?? []).Select(p => p.Tipo).ToArray())
                ?? throw new MissingMethodException(tipo.Name, name));
    }
}

namespace Java.Lang.Reflect
{
    public sealed class Method(MethodInfo metodo) : Java.Lang.Object
    {
        public Java.Lang.Object? Invoke(Java.Lang.Object? obj, params Java.Lang.Object?[]? args) =>
            (Java.Lang.Object?)metodo.Invoke(obj, args?.Select(a => a is Integer i ? i.Valor : (object?)a).ToArray());
    }
}

namespace Java.IO
{
    public class IOException(string? message) : Exception(message);

    public sealed class File(string pathname) : Java.Lang.Object
    {
        /// <summary>
        /// Path.GetFullPath also collapses . and .. segments, which Java's getAbsolutePath keeps;
        /// only getCanonicalPath resolves them.
        /// </summary>
        public string AbsolutePath => Path.GetFullPath(pathname);
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        readonly Guid _valor;
        UUID(Guid valor) => _valor = valor;

        /// <summary>
        /// Bad text throws FormatException from Guid.Parse, where Java's fromString throws
        /// IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string name) => new(Guid.Parse(name));
        public override string ToString() => _valor.ToString();
    }
}
