/*
 * Processes an upgrade feedback message from a device. The received bytes are parsed as JSON, the
 * sender is matched by IP to an entry in DeviceInfoCollection.DeviceList, and that entry's Message
 * is set from the Type and Error fields.
 */
using System;
using System.Linq;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NetFloorTool.Device;

namespace NetFloorTool.Com
{
    public partial class ComEvent
    {
        /// <summary>
        /// 升级
        /// </summary>
        private static void HandleUpgradeFeedback(string SrcIP, byte[] RecvBuf)
        {
            // Decodes with the platform's default code page, so the device's JSON must be readable
            // in that encoding.
            string text = System.Text.Encoding.Default.GetString(RecvBuf);
            dynamic json = (JObject)JsonConvert.DeserializeObject(text);
            int DevIndex = -1;
            // Linear scan where the first entry with a matching IP wins; feedback from an IP not
            // in the list is dropped below.
            for (int i = 0; i < DeviceInfoCollection.DeviceList.Count(); i++)
            {
                if (DeviceInfoCollection.DeviceList[i].IP.Equals(SrcIP))
                {
                    DevIndex = i;
                    break;
                }
            }
            if (DevIndex < 0)
            {
                return;
            }

            // The dynamic JToken is converted to string here. Type values other than Download and
            // Burn change nothing.
            text = json["Type"];
            if (text.Length > 0)
            {
                if (text.Equals("Download"))
                {
                    text = json["Error"];
                    // An empty Error leaves the device's current Message unchanged.
                    if (text.Length > 0)
                    {
                        switch (text)
                        {
                            case "Start":
                                DeviceInfoCollection.DeviceList[DevIndex].Message = "Downloading";
                                break;
                            // Download only recognises Start, so any other Error value X shows as
                            // "Fail X".
                            default:
                                DeviceInfoCollection.DeviceList[DevIndex].Message = "Fail " + text;
                                break;
                        }
                    }
                }
                else if (text.Equals("Burn"))
                {
                    text = json["Error"];
                    if (text.Length > 0)
                    {
                        switch (text)
                        {
                            case "Start":
                                DeviceInfoCollection.DeviceList[DevIndex].Message = "Upgrading";
                                break;
                            // Only the Burn phase reports success, so "Upgrade OK" is the final
                            // status of a successful upgrade.
                            case "OK":
                                DeviceInfoCollection.DeviceList[DevIndex].Message = "Upgrade OK";
                                break;
                            default:
                                DeviceInfoCollection.DeviceList[DevIndex].Message = "Fail " + text;
                                break;
                        }
                    }
                }
            }
        }
    }
}
