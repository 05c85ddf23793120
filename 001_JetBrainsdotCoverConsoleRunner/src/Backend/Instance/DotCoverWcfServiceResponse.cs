/*
 * Carries warnings, errors and a timeout flag as a serializable data contract. An extension method
 * replays the warnings and errors to a message writer, each with the matching status.
 */
namespace JetBrains.dotCover.ConsoleRunner.Backend.Instance
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;
    using JetBrains.dotCover.ConsoleRunner.Backend.Parameters;

    [DataContract]
    public class DotCoverWcfServiceResponse
    {
        public DotCoverWcfServiceResponse(List<string> warnings, List<string> errors, bool timeoutExceeded)
        {
            Warnings = warnings;
            Errors = errors;
            TimeoutExceeded = timeoutExceeded;
        }

        [DataMember]
        public List<string> Warnings { get; set; }

        [DataMember]
        public List<string> Errors { get; set; }

        /// <summary>
        /// Not used by WriteErrorsAndWarnings, so callers must check it separately.
        /// </summary>
        [DataMember]
        public bool TimeoutExceeded { get; set; }
    }

    internal static class DotCoverWcfServiceResponseEx
    {
        /// <summary>
        /// All warnings are written before any errors. A null list throws when it is enumerated.
        /// </summary>
        public static void WriteErrorsAndWarnings(this DotCoverWcfServiceResponse response, ConsoleRunner.Backend.Commands.IMessageWriter messageWriter)
        {
            foreach (var warning in response.Warnings)
                messageWriter.WriteStatusMessage(ConsoleRunner.Backend.Commands.Status.Warning, warning);

            foreach (var error in response.Errors)
                messageWriter.WriteStatusMessage(ConsoleRunner.Backend.Commands.Status.Error, error);
        }
    }
}
