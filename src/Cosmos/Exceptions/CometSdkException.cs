using System;
using Cosmos;
using Cosmos.Exceptions;

namespace Cosmos.Exceptions
{
    /// <summary>
    /// 表示 Comet SDK 异常。
    /// </summary>
    public class CometSdkException : CosmosException
    {
        /// <summary>
        /// 初始化 <see cref="CometSdkException"/> 类的新实例。
        /// </summary>
        public CometSdkException()
            : base()
        {
        }

        /// <summary>
        /// 初始化 <see cref="CometSdkException"/> 类的新实例。
        /// </summary>
        public CometSdkException((long, string) tuple)
            : base(tuple.Item1, tuple.Item2)
        {
        }

        /// <summary>
        /// 初始化 <see cref="CometSdkException"/> 类的新实例。
        /// </summary>
        public CometSdkException(long errorType, string errorMessage)
            : base(errorType, errorMessage)
        {
        }

        /// <summary>
        /// 初始化 <see cref="CometSdkException"/> 类的新实例。
        /// </summary>
        public CometSdkException(long errorType, string errorMessage, string flag, Exception innerException = null)
            : base(errorType, errorMessage, flag, innerException)
        {
        }

        /// <summary>
        /// 获取错误类型。
        /// </summary>
        public long ErrorType => Code;

        /// <summary>
        /// 获取错误信息。
        /// </summary>
        public string ErrorMessage => Message;

        /// <summary>
        /// 错误后备数据，此数据可用于辅助错误报告。
        /// </summary>
        public object FallbackData { get; set; }
    }
}
