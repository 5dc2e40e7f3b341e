using System;
namespace MiniOS7_Utitlity_UDP
{
	public class Crc16
	{
		const ushort polynomial = 0xA001;
		static ushort[] table = new ushort[256];

		public ushort ComputeChecksum(byte[] bytes) 
		{
	        int byteCount = bytes.Length;
	        ushort crc=0;
			int pointIndex=0;
	        for (int i = 0; i < byteCount;i++ ) 
			{
				// High byte first: crc's top byte XOR the next input byte picks the table entry.
				// Starting at 0, empty input gives 0.
				crc = (ushort)(table[(crc >> 8) ^ bytes[pointIndex]] ^ (crc << 8));
		        pointIndex++;
	        }
	        return crc;
   	 	}		
		
		public byte[] ComputeChecksumBytes(byte[] bytes) 
		{
			// Byte order follows BitConverter, so a little-endian machine puts the low byte first.
			ushort crc = ComputeChecksum(bytes);
			//bit convert
			return (BitConverter.GetBytes(crc));
		}
		
		static Crc16()
		{
            // This is the static consructor that is called at most one time, before any 
            // instance constructor is invoked or member is accessed.

            // Initialize the lookup table.
			for (int i = 0; i < 256;++i) 
			{   
				// Entry i is byte i pushed through a 16-bit register with polynomial 0x1021, most
				// significant bit first.
				int temp = i << 8;
				int a=0;
				for (int j = 0; j < 8; ++j)
				{
					if(((a^temp) & 0x8000)!=0)
					{
						a = (a << 1)  ^ 0x1021;
					}
					else 
					{
						a <<= 1;
					}
					temp <<=  1;
				}
				table[i]=(ushort)a;
				Console.WriteLine("table]"+ i.ToString()+"],"+table[i].ToString("X"));
			}
		}
	}
}
