/*
 * Declares five exception types for array, array-set and user-attribute errors. Each derives from
 * ApplicationException and offers the usual three constructors (none, message, message plus inner
 * exception), which pass straight to the base class. They add no fields or behavior, so callers
 * can tell these errors apart only by their type.
 */
using System;

namespace Zensaro.Calvin.ArraySetIO
{
    /// <summary>
    /// Having a distinct type lets a catch block single out this error without inspecting the
    /// message text.
    /// </summary>
    public class ArrayDataArgumentException : System.ApplicationException
    {
        public ArrayDataArgumentException() : base()
        {
        }
        public ArrayDataArgumentException(string message) : base(message)
        {
        }
        /// <summary>
        /// Keeps the triggering exception as InnerException so a handler can still see the first
        /// failure.
        /// </summary>
        public ArrayDataArgumentException(string message, System.Exception inner) : 
            base(message, inner)
        {
        }
    }

    public class ArrayDataUniquenessException : System.ApplicationException
    {
        public ArrayDataUniquenessException() : base()
        {
        }
        public ArrayDataUniquenessException(string message) : base(message)
        {
        }
        public ArrayDataUniquenessException(string message, System.Exception inner) : 
            base(message, inner)
        {
        }
    }

    public class UserAttrArgException : System.ApplicationException
    {
        public UserAttrArgException() : base()
        {
        }
        public UserAttrArgException(string message) : base(message)
        {
        }
        public UserAttrArgException(string message, System.Exception inner) : 
            base(message, inner)
        {
        }
    }

    public class ArraySetDataUniquenessException : System.ApplicationException
    {
        public ArraySetDataUniquenessException() : base()
        {
        }
        public ArraySetDataUniquenessException(string message) : base(message)
        {
        }
        public ArraySetDataUniquenessException(string message, System.Exception inner) : 
            base(message, inner)
        {
        }
    }

    /// <summary>
    /// As with the other types, the message is whatever the thrower supplies; no text is built
    /// here.
    /// </summary>
    public class ArraySetDataArgumentException : System.ApplicationException
    {
        public ArraySetDataArgumentException() : base()
        {
        }
        public ArraySetDataArgumentException(string message) : base(message)
        {
        }
        public ArraySetDataArgumentException(string message, System.Exception inner) : 
            base(message, inner)
        {
        }
    }

}
