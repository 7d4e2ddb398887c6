using System.IO;
using Xunit;
namespace Welneza.Tests.Part003 {
[Collection("007")]
public class Scratch {
  [Fact] public void Dump() {
    var m = typeof(ScriptTests).GetMethod("Run", System.Reflection.BindingFlags.NonPublic|System.Reflection.BindingFlags.Static);
    File.WriteAllText("/tmp/h003/dump.txt", (string)m.Invoke(null, new object[]{"err.xmls", WELVINIA.XMLSMode.Core}));
  }
}}
