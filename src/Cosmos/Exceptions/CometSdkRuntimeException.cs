using System;

namespace Cosmos.Exceptions
{
    /// <summary>
    /// 表示 Comet SDK 运行时异常。
    /// </summary>
    public class CometSdkRuntimeException : CometSdkException
    {
        /// <summary>
        /// 初始化 <see cref="CometSdkRuntimeException"/> 类的新实例。
        /// </summary>
        public CometSdkRuntimeException()
            : base()
        {
        }

        /// <summary>
        /// 初始化 <see cref="CometSdkRuntimeException"/> 类的新实例。
        /// </summary>
        public CometSdkRuntimeException((long, string) tuple)
            : base(tuple)
        {
        }

        /// <summary>
        /// 初始化 <see cref="CometSdkRuntimeException"/> 类的新实例。
        /// </summary>
        public CometSdkRuntimeException(long errorType, string errorMessage)
            : base(errorType, errorMessage)
        {
        }

        /// <summary>
        /// 初始化 <see cref="CometSdkRuntimeException"/> 类的新实例。
        /// </summary>
        public CometSdkRuntimeException(long errorType, string errorMessage, string flag, Exception innerException = null)
            : base(errorType, errorMessage, flag, innerException)
        {
        }
    }
}
