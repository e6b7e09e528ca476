/*
 * Exceptions with fixed messages for a serializable class that lacks its required attribute or its
 * protected constructor taking a BlurSerializer. The second one names the offending type.
 */
using System;

namespace GARSALIA.Core
{
    public class BlurSerializerMissingAttributeException : Exception
    {
        public override string Message
        {
            get
            {
                return "All IBlurSerializable classes must have a BlurSerializable attribute e.g. [BlurSerializable(\"Base\", 3)]";
            }
        }

        public BlurSerializerMissingAttributeException()
        {}
    }

    public class BlurSerializerMissingConstructorException : Exception
    {
        private readonly string _typeName;

        public BlurSerializerMissingConstructorException(string typeName)
        {
            _typeName = typeName;
        }

        public override string Message
        {
            get
            {
                // Built on each read from the type name captured by the constructor.
                return
                    $"The class {_typeName} must have a protected ctor of signature Foo(BlurSerializer s)";
            }
        }
    }
}
