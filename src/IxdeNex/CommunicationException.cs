using System;
using System.Formats.Asn1;
using System.IO.Ports;

namespace IxdeNex
{
    [Serializable]
    public class CommunicationException:Exception
    {
        /// <summary>
        /// PLC错误代码
        /// </summary>
        public int? ErrorCode { get;}
        /// <summary>
        /// 异常类型
        /// </summary>
        public CommunicationErrorType ErrorType { get;}

        private string _message;
        /// <summary>
        /// Returns the text given to the constructor.
        /// </summary>
        public override string Message => _message;

        public CommunicationException(string message,CommunicationErrorType errorType, int? plcErrorCode = null,Exception innerException=null):base(message, innerException) 
        {
            ErrorCode = plcErrorCode;
            ErrorType = errorType;
            _message = message;
        }

        public override string ToString()
        {
            // Adds only the inner exception's message, one level deep, without stack traces.
            string innerException = InnerException != null ? "\nInner Exception: " + InnerException.Message :"";
            return $"{GetType().Name}: {Message}\n{innerException}";
        }
    }
}
