/*
 * Writes the product version as an XML file. The target path comes from the keyed output parameter
 * or, failing that, from a non-keyed path parameter. With neither, the command does nothing.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;
using JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag;
using JetBrains.dotCover.Shared.BuildScript;
using JetBrains.Util;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Commands.Version
{
    internal class VersionCommand : IConsoleCommand
    {
	    private readonly CommandExecutionContext myContext;
        private readonly IParameter<FileSystemPath> myOutput;

		public VersionCommand(CommandExecutionContext context, IParametersBag bag)
		{
			myContext = context;
			myOutput = new OutputParameter(bag, context.PathConverter);
			// The non-keyed parameter named Output is tried only when the keyed output is absent.
			if (!myOutput.HasValue)
			{
				myOutput = new NonKeyedPathParameter("Output", bag, context.PathConverter);
				if (!myOutput.HasValue)
					return;
			}

            // The output directory is prepared only once a path is known.
            myOutput.EnsureDirectoryExists();
		}

        public void Execute()
		{
			if (!myOutput.HasValue)
				return;

			try
			{
			    var versionInfo = new VersionInfo
			    {
                    Version = DotCoverBuildConstants.ProductVersion.ToString()
			    };

                var serializer = new XmlSerializer(typeof(VersionInfo));
                // StreamWriter replaces any existing content of the file.
                using (var outputStream = new StreamWriter(myOutput.Value.FullPath))
                {
                    serializer.Serialize(outputStream, versionInfo);
                }

				myContext.MessageWriter.WriteInternalMessage("Version info has been successfully written to the file '{0}'", myOutput.Value.FullPath);
			}
			catch (Exception ex)
			{
				// Any serialization or file error is rethrown as CommandExecutionException, with
				// the original as the inner exception.
				throw new CommandExecutionException("Failed to write version to file", ex);
			}
		}
	}
}
