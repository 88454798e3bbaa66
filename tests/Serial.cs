using Xunit;

namespace Ralvevex.Tests
{
    /// <summary>
    /// Tests that change process-wide state (the working directory, the type allow-lists, the
    /// plugin registry) run alone, after the others.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class Serial
    {
        public const string Name = "Serial";
    }
}
