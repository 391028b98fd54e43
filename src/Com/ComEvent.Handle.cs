/*
 * Defines the command codes exchanged with floor devices, plus the part of ComEvent that reacts to
 * incoming replies and sends two data-less commands. A received message reaches ComEventHandle
 * with its order, source address and raw payload. Only the search, upgrade and room-number
 * feedback codes are routed to handlers. The two send methods each build a one-byte zero payload
 * and pass it, with their order and target address, to Commucation.SendByUnicast.
 */
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using NetFloorTool.Network;

namespace NetFloorTool.Com
{
    /* 命令码枚举 */
    public enum FloorComOrder
    {
        /* 这里命令码按说是和com.env保持一致 实际上只有部分需要保持一致 比如sever发送的广播类命令，
            * 一般设计为sever发送商请求,client返回商回应. 请求和相应应该保持偶数差值.
            * 比如client和sever均可发起的类型,则是sever发送那方使用偶数命令码,client发送那方使用奇数
            * 命令码即可.
            * */
        /*空命令*/
        FLOORTOOL_COM_NONE = 0,
        /*广播搜索*/
        FLOORTOOL_COM_SERACH = 1,
        /*广播搜索反馈*/
        FLOORTOOL_COM_SERACH_FEEDBACK = 2,
        /*xml文件升级*/
        FLOORTOOL_COM_DEVICE_UPGRADE = 3,
        /*设备升级反馈*/
        FLOORTOOL_COM_DEVICE_UPGRADE_FEEDBACK = 4,
        /*设置房间号*/
        FLOORTOOL_COM_SET_ROOMNO = 5,
        /*设置房间号反馈*/
        FLOORTOOL_COM_SET_ROOMNO_FEEDBACK = 6,
        /*led闪烁*/
        FLOORTOOL_COM_LED_FLICKER = 7,

        /*进入调试模式*/
        FLOORTOOL_COM_DEBUG_MODE_ENTER = 8, 
        /// <summary>
        /// The exit code has no feedback code of its own; it takes the value right after the enter
        /// code.
        /// </summary>
        FLOORTOOL_COM_DEBUG_MODE_EXIT = 9,

        /*验证系统密码*/
        FLOORTOOL_COM_CHECK_SYSPWD = 10,
        /// <summary>
        /// From here on, every feedback code is its request plus one, for example check password at
        /// 10 and its feedback at 11.
        /// </summary>
        FLOORTOOL_COM_CHECK_SYSPWD_FEEDBACK = 11,

        /*下载门磁卡列表*/
        FLOORTOOL_COM_GET_CARD_DB = 12,
        FLOORTOOL_COM_GET_CARD_DB_FEEDBACK = 13,

        /*注册门磁卡*/
        FLOORTOOL_COM_REGISTER_CARD = 14,
        FLOORTOOL_COM_REGISTER_CARD_FEEDBACK = 15,

        /*删除门磁卡*/
        FLOORTOOL_COM_DELETE_CARD = 16,
        FLOORTOOL_COM_DELETE_CARD_FEEDBACK = 17,

        /*下载门磁卡配置文件*/
        FLOORTOOL_COM_DOWNLOAD_CARD = 18,
        FLOORTOOL_COM_DOWNLOAD_CARD_FEEDBACK = 19,

        /*下载号码簿头文件*/
        FLOORTOOL_COM_GET_CONTACT_DB = 20,
        FLOORTOOL_COM_GET_CONTACT_DB_FEEDBACK = 21,

        /*添加号码簿内容*/
        FLOORTOOL_COM_REGISTER_CONTACT = 22,
        FLOORTOOL_COM_REGISTER_CONTACT_FEEDBACK = 23,

        /*删除号码簿内容*/
        FLOORTOOL_COM_DELETE_CONTACT = 24,
        FLOORTOOL_COM_DELETE_CONTACT_FEEDBACK = 25,

        /*下载号码簿头文件及内容文件*/
        FLOORTOOL_COM_DOWNLOAD_CONTACT = 26,
        FLOORTOOL_COM_DOWNLOAD_CONTACT_FEEDBACK = 27,

        /*清除设备房间号/门牌信息*/
        FLOORTOOL_COM_CLEAR_ROOMNO = 28,

        /*导出主机设置*/
        FLOORTOOL_COM_EXPORT_CONFIG = 29,
        FLOORTOOL_COM_EXPORT_CONFIG_FEEDBACK= 30,

        /*导入主机设置*/
        FLOORTOOL_COM_IMPORT_CONFIG= 31,
        FLOORTOOL_COM_IMPORT_CONFIG_FEEDBACK = 32,

        /*修改宅户联系人名字/设备编号/设备号*/
        FLOORTOOL_COM_MODIFY_CONTACT = 33,
        FLOORTOOL_COM_MODIFY_CONTACT_FEEDBACK = 34,

        /*清除主机设定*/
        FLOORTOOL_COM_RESET_SETTING = 35,
        FLOORTOOL_COM_RESET_SETTING_FEEDBACK = 36,
    }

    public partial class ComEvent
    {
        /***************************Handle**************/
        public static void ComEventHandle(FloorComOrder Order, string SrcIP, byte[] RecvBuf)
        {

            // Any order not listed here, including the requests this side sends out, reaches the
            // default branch and is ignored without a reply.
            switch(Order)
            {
                /*以下是主机要处理的命令，其他命令都是识别码设备要处理的*/
                case FloorComOrder.FLOORTOOL_COM_SERACH_FEEDBACK:
                    // Search feedback is handled from the payload alone; the sender's address is
                    // not passed on.
                    HandleSerachFeedback(RecvBuf);
                    break;

                case FloorComOrder.FLOORTOOL_COM_DEVICE_UPGRADE_FEEDBACK:
                    HandleUpgradeFeedback(SrcIP, RecvBuf);
                    break;

                case FloorComOrder.FLOORTOOL_COM_SET_ROOMNO_FEEDBACK:
                    HandleSetRoomInfoFeedback(SrcIP,RecvBuf);
                    break;

                default:
                    break;
            }
        }

    public static void SendLedFlickerEvent(string DstIP)
    {
        // The command carries no data, yet a single zero byte is still sent as the payload.
        byte[] buff = new byte[1];
        buff[0] = 0;
        Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_LED_FLICKER, buff, DstIP);
    }

    public static void SendClearRoomNoEvent(string DstIP)
    {
        // Built the same way as the LED flicker command, differing only in the order code sent.
        byte[] buff = new byte[1];
        buff[0] = 0;
        Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_CLEAR_ROOMNO, buff, DstIP);
    }
}



}
