/*
 * Declares five exception types that each derive straight from Exception, with no shared base,
 * state or extra members; each offers a parameterless constructor and one forwarding a message.
 */
using System;

namespace DrabeTia.Exceptions
{
    /// <summary>
    /// Since none of these types inherits from another, catching one never catches the rest; a
    /// single handler for all five must catch Exception.
    /// </summary>
    public class DrabeTiaBadRequestException : Exception
    {
        public DrabeTiaBadRequestException()
        {
        }

        /// <summary>
        /// The message reaches Exception unchanged and is read back through Message.
        /// </summary>
        public DrabeTiaBadRequestException(string message) : base(message)
        {
        }
    }

    public class DrabeTiaForbiddenException : Exception
    {
        public DrabeTiaForbiddenException()
        {
        }

        public DrabeTiaForbiddenException(string message) : base(message)
        {
        }
    }

    public class DrabeTiaInternalException : Exception
    {
        public DrabeTiaInternalException()
        {
        }

        public DrabeTiaInternalException(string message) : base(message)
        {
        }
    }

    public class DrabeTiaNotFoundException : Exception
    {
        public DrabeTiaNotFoundException()
        {
        }

        public DrabeTiaNotFoundException(string message) : base(message)
        {
        }
    }

    public class DrabeTiaUnauthenticatedException : Exception
    {
        public DrabeTiaUnauthenticatedException()
        {
        }

        public DrabeTiaUnauthenticatedException(string message) : base(message)
        {
        }
    }
}
