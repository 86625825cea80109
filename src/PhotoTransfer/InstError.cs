/*
 * Holds an error code, reason and description, and formats them as key=value lines.
 */
namespace PhotoTransfer
{
    public class InstError
    {
        public const string KError = "error";
        public const string KErrorReason = "error_reason";
        public const string KErrorDescription = "error_description";

        public string Error
        {
            get;
            set;
        }

        public string ErrorReason
        {
            get;
            set;
        }

        public string ErrorDescription
        {
            get;
            set;
        }

        /// <summary>
        /// Yields three newline-separated lines; an unset property leaves its value empty, e.g.
        /// "error=".
        /// </summary>
        public override System.String ToString()
        {
            return KError + "=" + Error + "\nerror_reason=" + ErrorReason + "\nerror_description=" + ErrorDescription;
        }
    }
}
