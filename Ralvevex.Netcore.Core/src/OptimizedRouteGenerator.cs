using System.IO;
using System.Text.Json;

namespace Ralvevex.Netcore.Core
{
    public class OptimizedRouteGenerator
    {
        /// <summary>
        /// Writes the command tree, nested commands unresolved, as JSON to &lt;id&gt;.json in the
        /// working directory.
        /// </summary>
        /// <returns>The path of the written file.</returns>
        public string GenerateNewOptimization(string id, Command command)
        {
            var path = Path.GetFullPath(id + ".json");
            File.WriteAllText(path, JsonSerializer.Serialize(command, new JsonSerializerOptions { WriteIndented = true }));
            return path;
        }
    }
}
