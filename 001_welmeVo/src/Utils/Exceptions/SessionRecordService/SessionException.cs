/*
 * Exception that passes its message straight to the base Exception.
 */
using System;

namespace welmeVo.Utils.Exceptions.SessionRecordService
{
    public class SessionException : Exception
    {
        public SessionException(string message) : base(message) { }
    }
}
