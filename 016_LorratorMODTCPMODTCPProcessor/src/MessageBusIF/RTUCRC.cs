namespace Lorrator.MODTCP.MODTCPProcessor.MessageBusIF
{
	/// <summary>
	/// MODBus RTU CRC-16 (polynomial 0xA001 reflected, start 0xFFFF); sent low byte first.
	/// </summary>
	static class RTUCRC
	{
		internal static ushort Calculate(byte[] buffer, int offset, int length)
		{
			ushort crc = 0xFFFF;
			for (int i = offset; i < offset + length; i++)
			{
				crc ^= buffer[i];
				for (int bit = 0; bit < 8; bit++)
				{
					crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
				}
			}
			return crc;
		}

		/// <summary>
		/// True when the last two bytes of the frame are the CRC of the bytes before them.
		/// </summary>
		internal static bool Check(byte[] buffer, int offset, int length)
		{
			if (length < 2 || offset + length > buffer.Length)
			{
				return false;
			}
			ushort crc = Calculate(buffer, offset, length - 2);
			return buffer[offset + length - 2] == (crc & 0xFF) && buffer[offset + length - 1] == (crc >> 8);
		}
	}
}
