/*
 * Base64-encodes bytes and hands them, with a file name, to JavaScript saveAsFile.
 */
using Microsoft.JSInterop;

namespace ValdaDex.Pages
{
	public static class FileUtil
	{
		public static ValueTask<object> SaveAs(this IJSRuntime js, string filename, byte[] data) =>
			js.InvokeAsync<object>("saveAsFile", filename, Convert.ToBase64String(data));
	}
}
