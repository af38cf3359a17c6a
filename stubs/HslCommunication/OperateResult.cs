// Stands in for the unavailable HslCommunication package: the result type its reads and writes return.
namespace HslCommunication
{
    /// <summary>
    /// 一次读写的结果：成功与否和失败原因
    /// </summary>
    public class OperateResult
    {
        public OperateResult()
        {
        }

        public OperateResult(string message)
        {
            Message = message;
        }

        public bool IsSuccess { get; set; }
        public string Message { get; set; } = "";

        public static OperateResult CreateSuccessResult()
        {
            return new OperateResult { IsSuccess = true, Message = "成功" };
        }

        public static OperateResult<T> CreateSuccessResult<T>(T content)
        {
            return new OperateResult<T> { IsSuccess = true, Message = "成功", Content = content };
        }

        public static OperateResult<T> CreateFailedResult<T>(string message)
        {
            return new OperateResult<T> { IsSuccess = false, Message = message };
        }
    }

    /// <summary>
    /// 带读取内容的结果
    /// </summary>
    public class OperateResult<T> : OperateResult
    {
        public T Content { get; set; }
    }
}
