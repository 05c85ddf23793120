/*
 * Declares the "RemoteApiEndpoint" StringParameter with a nested validator whose Validate performs
 * no checks on the value.
 */
using JetBrains.Annotations;

namespace JetBrains.dotCover.ConsoleRunner.Backend.Parameters
{
  internal class RemoteApiEndpointParameter : StringParameter
  {
    public RemoteApiEndpointParameter(JetBrains.dotCover.ConsoleRunner.Backend.Parameters.Bag.IParametersBag bag) : base(bag, Validator.Instance, "RemoteApiEndpoint")
    {
    }
    private class Validator : IStringValueValidator
    {
      [NotNull] public static readonly IStringValueValidator Instance = new Validator();
      public Validator()
      {
      }

      public void Validate(string value) {}
    }
  }
}
