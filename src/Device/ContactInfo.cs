/*
 * Holds one contact's fields as strings and raises PropertyChanged so data bindings refresh. The
 * room is kept as a single numeric code in _RoomNo. UnitNo, RoomNo and RoomNoInfoString are each
 * computed from it on every read: the unit is the code divided by 10000 and the room is the
 * remainder. Both room setters store the same raw code and notify all three derived names.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace NetFloorTool.Device
{
    /// <summary>
    /// ContactInfo 类表示联系人信息
    /// 包含联系人的基本信息、房间号、SIP账户等
    /// 实现了 INotifyPropertyChanged 接口以支持数据绑定
    /// </summary>
    public class ContactInfo : INotifyPropertyChanged
    {
        // 属性变更通知事件
        public event PropertyChangedEventHandler PropertyChanged;

        // 联系人编号相关字段
        private string _No = "";
        // 房间号相关字段
        private string _RoomNo = "";
        // 联系人姓名相关字段
        private string _Name = "";
        // 联系人UUID相关字段
        private string _UUID = "";
        // SIP账户相关字段
        private string _SIPAccount = "";
        // 关联编号相关字段
        private string _RelateNo = "";

        /// <summary>
        /// 联系人编号属性
        /// </summary>
        public string No
        {
            get { return _No; }
            set { _No = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("No")); }
        }

        /// <summary>
        /// 单元号属性
        /// 根据房间号计算得出的单元号（房间号除以10000的商，为0时为空）
        /// </summary>
        public string UnitNo
        {
            get 
            { 
                // Reading this requires _RoomNo to hold an integer string; int.Parse throws on the
                // initial empty value.
                int rNo = int.Parse(_RoomNo);
                int unit = 0;

                // Integer division gives the unit, e.g. code 10502 gives unit 1, while code 502
                // gives 0 and so returns an empty string.
                unit = rNo / 10000;

                if (unit == 0)
                    return "";
                else
                    return unit.ToString();
            }
        }

        /// <summary>
        /// 联系人所在房间信息属性
        /// 格式为"单元号-房间号"或仅"房间号"
        /// </summary>
        public string RoomNoInfoString
        {
            get 
            {
                // This parses the code itself, and UnitNo parses it again when it builds the text.
                int rNo = int.Parse(_RoomNo);
                int unit = 0;
                int room = 0;

                unit = rNo / 10000;
                room = rNo % 10000;

                // For example, 10502 becomes "1-502", while 502 stays "502" with no unit prefix.
                if (unit!=0) 
                    return UnitNo+"-"+room.ToString();
                else return room.ToString();
            }
            set 
            { 
                // Stores the value as a raw code rather than the "unit-room" text, so it must be a
                // plain number such as 10502, not "1-502".
                _RoomNo = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomNoInfoString"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomNo"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnitNo"));
            }
        }

        /// <summary>
        /// 实际房间号属性
        /// 去掉单元号后的实际房间号
        /// </summary>
        public string RoomNo
        {
            get 
            { 
                int rNo = int.Parse(_RoomNo);
                int room = 0;

                // The remainder drops the unit, so 10502 reads back as "502".
                room = rNo % 10000;

                return room.ToString();
            }
            set 
            { 
                // Stores the full code given, but the getter returns only the room part, so
                // reading this and writing it back loses the unit.
                _RoomNo = value; 
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomNoInfoString"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomNo"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnitNo"));
            }
        }

        /// <summary>
        /// 联系人姓名属性
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); }
        }

        /// <summary>
        /// 联系人UUID属性
        /// </summary>
        public string UUID
        {
            get { return _UUID; }
            set { _UUID = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UUID")); }
        }

        /// <summary>
        /// SIP账户属性
        /// </summary>
        public string SIPAccount
        {
            get { return _SIPAccount; }
            set { _SIPAccount = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SIPAccount")); }
        }

        /// <summary>
        /// 关联编号属性
        /// </summary>
        public string RelateNo
        {
            get { return _RelateNo; }
            set { _RelateNo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RelateNo")); }
        }

    }
}
