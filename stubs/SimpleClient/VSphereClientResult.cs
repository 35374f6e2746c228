// Stands in for SimpleClient.Providers.VSphereClientResult, the outcome of a SimpleClient vSphere call:
// success flag, message and the returned object.
using Newtonsoft.Json;

namespace SimpleClient.Providers
{
    public class VSphereClientResult
    {
        public VSphereClientResult(bool isSuccess, string message)
        {
            IsSuccess = isSuccess;
            Message = message;
        }

        public bool IsSuccess { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
        public string ResultJson { get; set; }

        public object GetResult() => Result;

        public T GetResult<T>()
        {
            if (Result is T t) return t;
            if (Result == null && ResultJson != null) return JsonConvert.DeserializeObject<T>(ResultJson);
            return default(T);
        }

        internal static VSphereClientResult Ok(object result, string message = "") => new VSphereClientResult(true, message) { Result = result };
        internal static VSphereClientResult Error(string message) => new VSphereClientResult(false, message);
    }
}
