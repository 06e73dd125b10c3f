/*
 * Maps a Duo device from a JSON reply, using the snake_case names in the DataMember attributes. It
 * turns the device's capability strings into enum values and then into one combined capability
 * value, which is used to build a DuoTwoFactorDevice.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Daldevel.Launcher.Sources.Dps.Enums;
using Daldevel.Launcher.TwoFactor.Duo;

namespace Daldevel.Launcher.Sources.Dps.Models
{
    [DataContract(Name = "devices")]
    public class DuoDevice
    {
        [DataMember(Name = "capabilities")]
        public List<string> Capabilities { get; set; }
        /// <summary>
        /// This list is rebuilt from Capabilities on every read, so changes to the string list show
        /// up at once.
        /// </summary>
        public List<DuoCapability> CapabilitiesType => GetCapabilitiesFromStringList();
        [DataMember(Name = "device")]
        public string Device { get; set; }
        [DataMember(Name = "display_name")]
        public string DisplayName { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "number")]
        public string Number { get; set; }
        [DataMember(Name = "sms_nextcode")]
        public string SmsNextCode { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }

        private List<DuoCapability> GetCapabilitiesFromStringList()
        {
            var list = new List<DuoCapability>();

            // A missing capability list yields an empty list, which GetDuoTwoFactorCapability then
            // folds to DuoCapability.None.
            if (Capabilities == null)
                return list;

            foreach (var stringValue in Capabilities)
            {
                switch (stringValue)
                {
                    case "push":
                        list.Add(DuoCapability.Push);
                        break;
                    case "phone":
                        list.Add(DuoCapability.Phone);
                        break;
                    case "sms":
                        list.Add(DuoCapability.Sms);
                        break;
                    // An unknown string adds DuoCapability.None rather than being skipped. In the
                    // bitwise OR below it then adds nothing to the result.
                    default:
                        list.Add(DuoCapability.None);
                        break;
                }
            }

            return list;
        }

        /// <summary>
        /// Combines all capabilities into one flags value by bitwise OR. A device with no
        /// capabilities yields the default (zero) value.
        /// </summary>
        private DuoTwoFactorCapability GetDuoTwoFactorCapability()
        {
            // For example, ["push", "sms"] folds to Push | Sms, which is then cast to
            // DuoTwoFactorCapability.
            return (DuoTwoFactorCapability)CapabilitiesType.Aggregate(
                DuoCapability.None, (a, b) => a | b);
        }

        internal DuoTwoFactorDevice ToDuoTwoFactorDevice()
        {
            // Only the combined capability, the device ID and the display name are passed on. The
            // other fields stay in this model.
            return new DuoTwoFactorDevice(GetDuoTwoFactorCapability(), Device, DisplayName);
        }
    }
}
