/*
 * Reports whether an IOException's HResult matches either of two fixed codes.
 */
using System.IO;

namespace GARSALIA.Core
{
	public static class ExceptionExtensions
	{
		public static bool IsDueToNoDiskSpace(this IOException ex)
		{
			return ex.HResult == unchecked((int)0x80070027) || ex.HResult == unchecked((int)0x80070070);
		}
	}
}
