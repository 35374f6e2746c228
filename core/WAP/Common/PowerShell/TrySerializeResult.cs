/*
 * Plain holder for two boolean flags, IsSuccess and IsUnSafe, and a string Value. The flags start
 * false and Value starts null, and all three can be set freely.
 */
namespace SelbeLix.WAP.Common.PowerShell
{
    public class TrySerializeResult
    {
        private bool isUnSafe = false;
        private bool isSuccess = false;
        private string value;

        public TrySerializeResult()
        {
        }

        public bool IsUnSafe
        {
            get { return isUnSafe; }
            set { isUnSafe = value; }
        }

        public bool IsSuccess
        {
            get { return isSuccess; }
            set { isSuccess = value; }
        }

        public string Value
        {
            get { return value; }
            set { this.value = value; }
        }
    }
}
