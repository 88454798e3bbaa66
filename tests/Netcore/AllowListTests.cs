/*
 * Checks that EnableNamespace and EnableType turn GetType into an allow list matched by regular
 * expressions, and clears both stores afterwards.
 */
using Ralvevex.Netcore.Core.NamespaceCaches;
using Ralvevex.Netcore.Core.TypeCaches;
using Xunit;
using static Ralvevex.Tests.Netcore.Bridge;

namespace Ralvevex.Tests.Netcore
{
    /// <summary>
    /// Shares the serial collection because the allow lists are process-wide and would refuse types
    /// in tests running alongside.
    /// </summary>
    [Collection(Serial.Name)]
    public class AllowListTests
    {
        [Fact]
        public void EnabledNamespacesAndTypesRestrictGetType()
        {
            try
            {
                Assert.Equal(0, Result(CommandType.EnableNamespace, "^System\\.Text$"));

                Assert.Contains("Type System.Math not allowed", Error(Send(TypeOf("System.Math"))));
                Assert.Equal(CommandType.Reference, Send(TypeOf("System.Text.StringBuilder")).CommandType);

                // Allowed types add to the allowed namespaces: Math becomes usable while
                // System.IO.File is still refused.
                Assert.Equal(0, Result(CommandType.EnableType, "^System\\.Math$"));
                Assert.Equal(7, Result(CommandType.InvokeStaticMethod, TypeOf("System.Math"), "Max", 3, 7));
                Assert.Contains("not allowed", Error(Send(TypeOf("System.IO.File"))));
            }
            finally
            {
                NamespacesCacheStore.Instance.ClearCache();
                TypesCacheStore.Instance.ClearCache();
            }
        }
    }
}
