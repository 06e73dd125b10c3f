/*
 * Common result shape for operations: an outcome, an optional existence flag, a warning flag and
 * error details, which can be turned into readable text.
 */
using Daldevel.Launcher.Sources.Common.Enums;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Daldevel.Launcher.Sources.Common.Entities
{
    [Serializable]
    public class BaseResultEntity
    {
        [DefaultValue(null)]
        public int? DetailedErrorID { get; set; }
        [DefaultValue("")]
        public string DetailedErrorMessage { get; set; }
        [DefaultValue("")]
        public string ErrorMessage { get; set; }
        [DefaultValue(null)]
        public bool? Exists { get; set; }
        public bool IsWarning { get; set; }
        [DefaultValue(null)]
        public SaveResult Result { get; set; }
        
        /// <summary>
        /// Lets a result be used where a string is expected; a null result becomes an empty string
        /// instead of throwing.
        /// </summary>
        public static implicit operator string(BaseResultEntity result)
        {
            if (result == null)
            {
                return string.Empty;
            }

            return result.ToString();
        }

        /// <summary>
        /// Each part that is set gets its own line. ErrorMessage "Save failed" with DetailedErrorID
        /// 7 gives "Save failed", then "Detailed error ID: 7", and a result with nothing set gives
        /// an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(1024);
            if (!string.IsNullOrEmpty(ErrorMessage))
            {
                sb.AppendLine(ErrorMessage);
            }

            if (DetailedErrorID.HasValue)
            {
                sb.Append("Detailed error ID: ");
                // The invariant culture keeps the number free of culture-specific formatting.
                sb.AppendLine(DetailedErrorID.Value.ToString(CultureInfo.InvariantCulture));
            }

            if (!string.IsNullOrEmpty(DetailedErrorMessage))
            {
                sb.AppendLine(DetailedErrorMessage);
            }

            return sb.ToString();
        }
    }
}
