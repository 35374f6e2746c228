/*
 * Carries the outcome of a client call: a success flag, an optional message and an untyped
 * payload. Static factories build it, and a typed cast reads the payload back. The subclass adds
 * fields describing a VM operation.
 */
namespace SelbeLix.VMware.VimClient {
    public class CAVimClientResult {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
        public CAVimClientResult(bool isSuccess, string message = null) {
            this.IsSuccess = isSuccess;
            this.Message = message;
        }
        public static CAVimClientResult GetSuccess(string message = null, object resultObj = null) {
            return Get(resultObj, true, message);
        }
        public static CAVimClientResult GetError(string message = null) {
            return new CAVimClientResult(false, message);
        }
        /// <summary>
        /// Passing a bare bool picks this overload over Get(object, ...), since bool matches
        /// exactly, so no payload is set.
        /// </summary>
        public static CAVimClientResult Get(bool isSuccess, string message = null) {
            return new CAVimClientResult(isSuccess, message);
        }
        public static CAVimClientResult Get(object resultObj, bool isSuccess = true, string message = null) {
            return new CAVimClientResult(isSuccess, message) { Result = resultObj };
        }
        /// <summary>
        /// Returns null when no payload is set, but a payload of another type throws
        /// InvalidCastException rather than yielding null.
        /// </summary>
        public T GetResult<T>() where T : class {
            if(this.Result != null) {
                return (T)this.Result;
            }
            return null;
        }
    }
    public class CAVimVMOperationResult : CAVimClientResult {
        public string VMName { get; set; }
        public string HostName { get; set; }
        public string HostServerUrl { get; set; }
        public string Operation { get; set; }
        /// <summary>
        /// Defaults to failure, unlike Get(object, ...), whose isSuccess defaults to true.
        /// </summary>
        public CAVimVMOperationResult(bool isSuccess = false, string message = null) : base(isSuccess, message) {
        }
    }
}
