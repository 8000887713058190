using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Balancity.Tests
{
    /// <summary>
    /// Makes an older save from one the game wrote: its leading version record gets another major
    /// version, the rest stays as written.
    /// </summary>
    public static class SaveFile
    {
        public static void SetVersion(string file, int major)
        {
            byte[] bytes = File.ReadAllBytes(file);
            var formatter = new BinaryFormatter();
            var input = new MemoryStream(bytes);
            object version = formatter.Deserialize(input);
            version.GetType().GetField("mayor").SetValue(version, major);
            using (FileStream output = File.Create(file))
            {
                formatter.Serialize(output, version);
                output.Write(bytes, (int)input.Position, bytes.Length - (int)input.Position);
            }
        }
    }
}
