using System;
using System.Reflection;

namespace Zendazo
{
    /// <summary>
    /// Raised by the runtime when a script or the host breaks one of its rules (missing scope or
    /// code in the broox, unmatched unsubscribe, a global script run twice, a failed conversion).
    /// </summary>
    public class BrooRuntimeException : Exception
    {
        public BrooRuntimeException(string message)
            : base(message)
        {
        }

        public BrooRuntimeException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// One frame of a script's stack at the point an exception left the interpreter.
    /// </summary>
    public class BrooStackFrame
    {
        public string File { get; set; }
        public int Line { get; set; }
        /// <summary>
        /// Start of the running code block in the broox.
        /// </summary>
        public int CodePtr { get; set; }
        /// <summary>
        /// Offset of the failing instruction inside the code block.
        /// </summary>
        public int Offset { get; set; }
        public string Name { get; set; }
    }
}

namespace Zendazo.Runtime
{
    /// <summary>
    /// The host object behind the undefined value.
    /// </summary>
    public sealed class Undefined
    {
        public static readonly Undefined Instance = new Undefined();

        private Undefined()
        {
        }

        public override string ToString()
        {
            return "undefined";
        }
    }

    /// <summary>
    /// Stands for the type of null, which has no System.Type of its own.
    /// </summary>
    public sealed class NullPlaceHolder
    {
    }

    /// <summary>
    /// The object a primitive script value (string, number, boolean) presents to the binding: its
    /// members are looked up on the adapter of this type.
    /// </summary>
    public sealed class Primitive
    {
        public readonly Type Type;

        public Primitive(Type type)
        {
            Type = type;
        }
    }

    public class ConversionFailedException : BrooRuntimeException
    {
        public ConversionFailedException(Value val, Type typ)
            : base(string.Format("can't convert {0} to {1}", val == null ? "null" : val.GetType().Name, typ))
        {
        }
    }

    public class DynamicMarshalException : BrooRuntimeException
    {
        public DynamicMarshalException(Type from, Type to)
            : base(string.Format("can't marshal {0} to {1}", from, to))
        {
        }
    }

    public class MissingBindingException : BrooRuntimeException
    {
        public MissingBindingException()
            : base("no delegate adapter in the binding assembly")
        {
        }
    }

    public class InvalidEnumeratorException : BrooRuntimeException
    {
        public InvalidEnumeratorException(string value)
            : base("not enumerable: " + value)
        {
        }
    }

    public class ArgumentNotFoundException : BrooRuntimeException
    {
        public ArgumentNotFoundException(MethodBase method, string name)
            : base(string.Format("argument '{0}' missing in call to {1}.{2}", name, method.DeclaringType, method.Name))
        {
        }
    }

    public class NotCallableException : BrooRuntimeException
    {
        public NotCallableException()
            : base("value is not callable")
        {
        }
    }

    public class MethodNotFoundException : BrooRuntimeException
    {
        public MethodNotFoundException(Type type, string name, bool isconst)
            : base(string.Format("no {0}method '{1}' matches the arguments on {2}", isconst ? "const " : "", name, type))
        {
        }
    }

    public class PropertyGetterNotFoundException : BrooRuntimeException
    {
        public PropertyGetterNotFoundException(Type type, string name)
            : base(string.Format("no getter for property '{0}' on {1}", name, type))
        {
        }
    }

    public class PropertySetterNotFoundException : BrooRuntimeException
    {
        public PropertySetterNotFoundException(Type type, string name)
            : base(string.Format("no setter for property '{0}' on {1}", name, type))
        {
        }
    }

    public class SubscriptGetterNotFoundException : BrooRuntimeException
    {
        public SubscriptGetterNotFoundException(Type type)
            : base("no subscript getter on " + type)
        {
        }
    }

    public class SubscriptSetterNotFoundException : BrooRuntimeException
    {
        public SubscriptSetterNotFoundException(Type type)
            : base("no subscript setter on " + type)
        {
        }
    }

    /// <summary>
    /// An adapter in the binding assembly breaks the binding's rules (ambiguous overloads, optional
    /// parameters before positional ones).
    /// </summary>
    public class InvalidTypeBindingException : BrooRuntimeException
    {
        public InvalidTypeBindingException(Type type, string message)
            : base(type + ": " + message)
        {
        }
    }

    public class InvalidPropertyException : BrooRuntimeException
    {
        public InvalidPropertyException(string message)
            : base(message)
        {
        }
    }

    public class InvalidSubscriptException : BrooRuntimeException
    {
        public InvalidSubscriptException(string message)
            : base(message)
        {
        }
    }
}
