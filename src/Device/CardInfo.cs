using System;
using System.Windows;
using System.ComponentModel;

namespace NetFloorTool.Device
{
    /// <summary>
    /// CardInfo 类表示门卡信息
    /// 包含门卡的编号、关联房间号、门卡号等信息
    /// 实现了 INotifyPropertyChanged 接口以支持数据绑定
    /// </summary>
    public class CardInfo : INotifyPropertyChanged
    {
        // 属性变更通知事件
        public event PropertyChangedEventHandler PropertyChanged;

        // 门卡编号相关字段
        private string _No = "";
        // 房间号相关字段
        private string _RoomNo = "";
        // 门卡号相关字段
        private string _CardNo = "";
        // 门卡类型相关字段
        private string _Type = "";

        /// <summary>
        /// 门卡编号属性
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
                // Throws until RoomNo holds a numeric code, because the field starts as an empty
                // string. Null or text outside int range throws as well.
                int rNo = int.Parse(_RoomNo);
                int unit = 0;

                // For example, code 30215 gives unit 3 and room 215, and 215 gives unit 0, which
                // shows as an empty string.
                unit = rNo / 10000;

                if (unit==0)
                    return "";
                else
                    return unit.ToString();
            }
        }

        /// <summary>
        /// 房间号属性
        /// 门卡关联的房间号（去掉单元号后的部分）
        /// 如果是管理卡，则显示为"Manage"
        /// </summary>
        public string RoomNo
        {
            get 
            {
                // This check runs before parsing, so a management card shows "Manage" whatever
                // code is stored.
                if (_Type == "1")
                    return "Manage";
                else
                {
                    int rNo = int.Parse(_RoomNo);
                    int room = 0;

                    room = rNo % 10000;

                    return room.ToString();
                }
            }
            // Stores the full code, but the getter returns only the room part, so reading and
            // writing back drops the unit. UnitNo is raised too, as it derives from the same code.
            set { _RoomNo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RoomNo")); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("UnitNo")); }
        }


        /// <summary>
        /// 门卡号属性
        /// 门卡的物理卡号
        /// </summary>
        public string CardNo
        {
            get { return _CardNo; }
            set { _CardNo = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CardNo")); }
        }

        /// <summary>
        /// 门卡类型属性
        /// 门卡类型（"1" 为管理卡）
        /// </summary>
        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
    }


}
