using SimpleJSON;
using Xunit;

namespace Game.Tests
{
    // SimpleJSON's missing part, through the shapes its callers read.
    public class JsonTests
    {
        [Fact]
        public void ParsesTheCallersShapesWithTheirRules()
        {
            // The BLE plugin's device list.
            JSONNode ble = JSON.Parse("{\"data\":[{\"name\":\"XStRobot\",\"address\":\"00:11\",\"advertising\":\"ABEi\",\"rssi\":-55}]}");
            Assert.IsType<JSONClass>(ble);
            Assert.IsType<JSONArray>(ble["data"]);
            Assert.Equal(1, ble["data"].Count);
            Assert.Equal("XStRobot", (string)ble["data"][0]["name"]);
            Assert.Equal(-55, ble["data"][0]["rssi"].AsInt);

            // A FAQ page list: a missing key is null, reads as a null string and gives an empty array.
            JSONNode faq = JSONNode.Parse(" {\"main_menu#main\": [ {\"title\":\"$700$Menu\", \"image\":\"\"} ] } ");
            JSONArray pages = faq["main_menu#main"].AsArray;
            Assert.Equal("$700$Menu", pages[0]["title"].Value);
            Assert.True(faq["edit"] == null);
            Assert.False(faq["main_menu#main"] == null);
            Assert.Null((string)faq["edit"]);
            Assert.Equal(0, faq["edit"].AsArray.Count);
            Assert.Null(pages[0]["title"].AsArray);
            Assert.True(pages[0]["image"] != null);

            // A tutorial step list: numbers and booleans culture-invariant, escapes read and written back.
            JSONNode tut = JSON.Parse("{\"steps\":[[{\"input\":2.5,\"active\":true,\"popup\":\"a\\\"b\\\\c\\n\\u0041\"}]]}");
            JSONNode cmd = tut["steps"][0][0];
            Assert.Equal(2.5f, cmd["input"].AsFloat);
            Assert.True(cmd["active"].AsBool);
            Assert.False(cmd["missing"].AsBool);
            Assert.Equal("a\"b\\c\nA", cmd["popup"].Value);
            Assert.Equal("\"a\\\"b\\\\c\\nA\"", cmd["popup"].ToString(false));
            JSONNode back = JSON.Parse(tut.ToString(false));
            Assert.Equal(cmd["popup"].Value, back["steps"][0][0]["popup"].Value);
            Assert.Equal(2.5f, back["steps"][0][0]["input"].AsFloat);

            Assert.Null(JSONNode.Parse(""));
        }
    }
}
