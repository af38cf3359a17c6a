/*
 * Drives a serial-connected instrument. OpenHiokiRm3545 opens the port with a two-second read
 * timeout. GetFetchResult writes the fixed FetchCMD bytes and then reads exactly readLen reply
 * bytes, and ChangeDataToD turns a reply in exponent notation into a Decimal. CheckTimerInit
 * starts a periodic timer that passes the port to the caller-supplied tTimerEvent, so the port
 * should be opened and tTimerEvent set before the timer starts.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace RENNETEC
{
	public class HiokiRm3545
	{
		public delegate void TimerEvent(Object state);
		SerialPort mSerialPort;
		public TimerEvent tTimerEvent;

		private byte[] FetchCMD =
			{0x3a, 0x46, 0x45, 0x54, 0x43, 0x68, 0x3f, 0x20, 0x4c, 0x49, 0x4d, 0x69, 0x74, 0x0d, 0x0a};
		Timer mCheckTimer;

		/// <summary>
		/// Only text containing an uppercase E is parsed, with NumberStyles.Float, so "1.2345E-02"
		/// gives 0.012345. Text without an E keeps the initial 0, and a parse failure gives 10000.
		/// </summary>
		public Decimal ChangeDataToD(String strData)
		{
			Decimal result = new Decimal(0);
			try
			{
				if (strData.Contains("E"))
				{
					result = Decimal.Parse(strData, System.Globalization.NumberStyles.Float);
				}
			}
			catch (Exception)
			{
				result = new Decimal(10000);
			}

			return result;
		}


		public void CheckTimerClose()
		{
			mCheckTimer.Change(Timeout.Infinite, 100);
		}



		public void CheckTimerInit(int timePeriod)
		{
			TimerCallback timerCallback = new TimerCallback(TimeoutHandler);
			mCheckTimer = new Timer(timerCallback, mSerialPort, Timeout.Infinite, timePeriod);
			mCheckTimer.Change(0, timePeriod);
		}

		public void CloseHiokiRm3545()
		{
			if (mSerialPort != null)
				mSerialPort.Close();
		}

		public byte[] GetFetchResult(int readLen)
		{
			try
			{
				byte[] resultBuf = new byte[readLen];
				mSerialPort.Write(FetchCMD, 0, FetchCMD.Length);
				for (int i = 0; i < resultBuf.Length; i++)
				{
					resultBuf[i] = (byte)mSerialPort.ReadByte();
				}
				return resultBuf;
			}
			catch
			{
				throw;
			}
		}

		public bool OpenHiokiRm3545(string portName, int baudRate)
		{

			try
			{
				mSerialPort = new SerialPort(portName, baudRate);
				mSerialPort.ReadTimeout = 2000;
				mSerialPort.Open();
			}
			catch (Exception e)
			{
				throw new Exception("打开阻坑测试仪失败" + portName + "是否被占用" + e.Message);
			}
			return true;
		}

		private void TimeoutHandler(Object state)
		{
			tTimerEvent(state);
		}
	}
}
