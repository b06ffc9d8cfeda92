using InsightConnect.Common.Extensions;

namespace InsightConnect.DataServices.ToolCommunication;

public static class CommandGenerator
{
	private const int ImageIdOffset = 0;
	private const int TotalPagesOffset = 20;
	private const int ChecksumOffset = 22;

	/// <summary>
	/// The flash image header that closes an upload, in one page: the image id from offset 0, the
	/// page count at 20 and the checksum at 22; every other byte stays zero.
	/// </summary>
	public static byte[] GetFlashImagePack(int imageId, ushort totalPages, ushort checksum, int pageDataSize)
	{
		var data = new byte[pageDataSize];

		imageId.GetBytes().CopyTo(data, ImageIdOffset);
		totalPages.GetBytes().CopyTo(data, TotalPagesOffset);
		checksum.GetBytes().CopyTo(data, ChecksumOffset);

		return data;
	}
}
