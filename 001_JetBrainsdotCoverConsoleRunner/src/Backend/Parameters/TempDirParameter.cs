/*
 * Path parameter bound to the TempDir key, with reading left to PathParameter.
 */
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
	internal class TempDirParameter : PathParameter
	{
		public TempDirParameter(IParametersBag bag, PathConverter pathConverter)
			: base(bag, pathConverter, "TempDir")
		{
		}
	}
}
