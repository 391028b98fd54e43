/*
 * Asks for a device's system password and reports the outcome through Result. Enter, or the Return
 * key, sends the password to the device's IP and starts a 500 ms timer that closes the window with
 * -2 if nothing comes back first. ComMsgHandle handles the device's feedback: it sets 0 when the
 * first byte is 1 and -3 otherwise, then closes.
 */
using NetFloorTool.Com;
using NetFloorTool.Network;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace NetFloorTool.Device
{
	/// <summary>
	/// PasswordInput.xaml 的交互逻辑
	/// </summary>
	public partial class PasswordInput : Window
	{
		DeviceInfo gDeviceInfo = null;
		/// <summary>
		/// -1 means no answer was set, 0 accepted, -2 timed out, -3 rejected.
		/// </summary>
		public int Result = -1;

		public PasswordInput(DeviceInfo Info)
		{
			InitializeComponent();
			gDeviceInfo = Info;
			Passwordbox.Focus();
		}

		private void Enter_Click(object sender, RoutedEventArgs e)
		{
			// One byte longer than the password, so the last byte stays zero and ends the string;
			// "1234" gives 5 bytes.
			byte[] senddata = new byte[Passwordbox.Password.Length + 1];
			Encoding.ASCII.GetBytes(Passwordbox.Password).CopyTo(senddata, 0);
			Commucation.SendByUnicast(FloorComOrder.FLOORTOOL_COM_CHECK_SYSPWD, senddata, gDeviceInfo.IP);

			DispatcherTimer timer = new DispatcherTimer();
			timer.Interval = System.TimeSpan.FromMilliseconds(500);
			timer.Tick += delegate
			{
				timer.Stop();
				Result = -2;
				Close();
			};
			timer.Start();
		}

		public void ComMsgHandle(FloorComOrder Order, byte[] DataBuf, string SrcIP)
		{
			// Result and Close are posted to the application dispatcher, since the caller's thread
			// may not be the UI thread.
			ThreadPool.QueueUserWorkItem(delegate (object state)
			{
				SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(Application.Current.Dispatcher));
				SynchronizationContext.Current.Post(pl =>
				{
					switch (Order)
					{
						case FloorComOrder.FLOORTOOL_COM_CHECK_SYSPWD_FEEDBACK:
							if (DataBuf[0] == 1)
								Result = 0;
							else
								Result = -3;
							Close();
							break;
					}
				}, null);
			});
		}

		private void PasswordKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
				Enter_Click(sender, e);
		}
	}
}
