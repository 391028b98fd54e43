/*
 * Holds a device name with parallel lists of file names and MD5 strings.
 */
using System.Collections.Generic;

namespace NetFloorTool.Com
{
    class UpgradeInfoObject
    {
        public string DeviceName;
        public List<string> FileName;
        public List<string> MD5;
    }
}
