/*
 * Turns byte snapshots of an input register into edge events. Each JPIO_Handle_Reg holds
 * JPIO_Handle_Bit entries, each with a bit mask, the last seen level and a pair of callbacks.
 * CheckIO compares a new register value with each entry's stored level. It fires the set callback
 * on a change from 0 to 1 and the reset callback on a change from 1 to 0, storing the new level
 * first. CheckIOAsync does the same but runs each callback on the thread pool and awaits it before
 * moving to the next bit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
//实时监测输入的变化

namespace RENNETEC
{
	public class JPIO
	{
		public List<JPIO_Handle_Reg> mJpioRegList = new List<JPIO_Handle_Reg>();

		public void CheckIO(JPIO_Handle_Reg reg, byte ioValue)
		{
			for (int i = 0; i < reg.bitList.Count; i++)
			{
				JPIO_Handle_Bit bit = reg.bitList[i];
				// Reg_bit is a mask, so with mask 0x04 a value of 0x06 counts as set and 0x02 as
				// cleared. An unchanged level fires nothing, and the callback receives the mask
				// rather than the register value.
				if ((ioValue & bit.Reg_bit) > 0)
				{
					if (bit.Last_value == 0)
					{
						bit.Last_value = 1;
						bit.value_Set_Event(bit.Reg_bit);
					}
				}
				else
				{
					if (bit.Last_value == 1)
					{
						bit.Last_value = 0;
						bit.value_Reset_Event(bit.Reg_bit);
					}
				}
			}
		}

		public async void CheckIOAsync(JPIO_Handle_Reg reg, byte ioValue)
		{
			for (int i = 0; i < reg.bitList.Count; i++)
			{
				JPIO_Handle_Bit bit = reg.bitList[i];
				if ((ioValue & bit.Reg_bit) > 0)
				{
					if (bit.Last_value == 0)
					{
						bit.Last_value = 1;
						await System.Threading.Tasks.Task.Run(() => {
							bit.value_Set_Event(bit.Reg_bit);
						});
					}
				}
				else
				{
					if (bit.Last_value == 1)
					{
						bit.Last_value = 0;
						await System.Threading.Tasks.Task.Run(() => {
							bit.value_Reset_Event(bit.Reg_bit);
						});
					}
				}
			}
		}

	

		/// <summary>
		/// 监测寄存器中bit值上升沿事件
		/// </summary>
		/// <param name="ioValue"></param>  IO寄存器的当前值
		public   delegate void  Value_Set_Event(  byte ioValue);

		/// <summary>
		/// 监测寄存器中bit值下降沿事件
		/// </summary>
		/// <param name="ioValue"></param>  IO寄存器的当前值
		public   delegate void Value_Reset_Event(  byte ioValue);

		public class JPIO_Handle_Bit
		{
			public Value_Set_Event value_Set_Event;
			public Value_Reset_Event value_Reset_Event;
			public JPIO_Handle_Bit()
			{
				Reg_bit = 0;
				Last_value = 0;
			}

			private byte regBit;
			private byte lastValue;

			public byte Reg_bit { get => regBit; set => regBit = value; }
			public byte Last_value { get => lastValue; set => lastValue = value; }
		}

		public class JPIO_Handle_Reg
		{
			public void AddJPioList(byte reg_bit, Value_Set_Event value_Set_Event, Value_Reset_Event value_Reset_Event)
			{
				JPIO_Handle_Bit ioBit = new JPIO_Handle_Bit
				{
					Reg_bit = reg_bit, 
				};
				ioBit.value_Set_Event += value_Set_Event;
				ioBit.value_Reset_Event += value_Reset_Event;
				bitList.Add(ioBit);
			}
			public List<JPIO_Handle_Bit> bitList = new List<JPIO_Handle_Bit>();

			private string regAddress;

			public string Reg_Address { get => regAddress; set => regAddress = value; }
		}
	}
}
