using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using TORDAZA;
using UnityEngine;
using Xunit;
using Net = TORDAZA.Net;

namespace Game.Tests
{
    // J20: the TORDAZA library: Net's server and node on loopback, Editors, Lexer/Tokenizer, Chronos, Containers, extensions.
    public class TordazaTests : EngineTest
    {
        [Fact]
        public void ServerAcceptsANodeExchangesPacketsAndTakesItBackAfterItLeaves()
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped so Net
            // can bind that port.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            int[] toNode = { 7, 9 }, toServer = { 3, 4 }, atNode = new int[2], atServer = new int[2];
            var server = new Net();
            var client = new Net();
            var again = new Net();
            // Each code pairs SEND on one side with LOOK on the other. Code 1 goes server to node,
            // code 2 node to server.
            server.Let(Net.SEND, 1, toNode);
            server.Let(Net.LOOK, 2, atServer);
            client.Let(Net.LOOK, 1, atNode);
            client.Let(Net.SEND, 2, toServer);
            // Net.node is static. It is cleared so no node from another test is reused.
            Net.node = null;
            try
            {
                Assert.True(server.AsServer(port, false));
                Assert.True(client.AsNode("robot", 0x01020304, IPAddress.Loopback.ToString(), port, false));
                // The server's node table is private and keyed by the hash code of the node's
                // name.
                var nodes = (Dictionary<int, Net.Node>)typeof(Net).GetField("nodes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(server);
                // The server only accepts inside ListenAsServer, so it is pumped up to 200 × 5 ms.
                for (int i = 0; i < 200 && nodes.Count == 0; i++) { server.ListenAsServer(); Thread.Sleep(5); }
                Assert.Equal("robot", Assert.Single(nodes.Values).name);
                Assert.Equal(0x01020304, nodes["robot".GetHashCode()].mask);
                for (int i = 0; i < 200 && (atNode[1] != 9 || atServer[1] != 4); i++)
                {
                    // Neither side runs on its own, so both are pumped until each has the other's
                    // second value.
                    client.Communication(Net.node.stream, Net.now(), true);
                    server.ListenAsServer();
                    Thread.Sleep(5);
                }
                Assert.True(Net.node.accepted);
                Assert.Equal(toNode, atNode);
                Assert.Equal(toServer, atServer);

                // the node leaves and the server goes on; back under its name, it gets a byte packet and a serialized one
                Net.Node robot = nodes["robot".GetHashCode()];
                // Packets let while the node is away still reach it when it comes back.
                server.Let(Net.SEND, 3, new byte[] { 5, 6 }, 0, 2);
                Net.Packet drawer = server.Serialize(Net.SEND, 4, "Drawer");
                Net.node.socket.Close();
                // The server notices the closed socket only while listening, and then records the
                // disconnection time.
                for (int i = 0; i < 200 && robot.last_disconnection == 0; i++) { server.ListenAsServer(); Thread.Sleep(5); }
                Assert.NotEqual(0, robot.last_disconnection);
                NetworkStream gone = robot.stream;
                Net.Packet bytes = again.Let(Net.LOOK, 3, new byte[2], 0, 2), obj = again.Serialize(Net.LOOK, 4, null);
                // The same name gives the same key, so the returning node takes the old entry.
                Assert.True(again.AsNode("robot", 0x01020304, IPAddress.Loopback.ToString(), port, false));
                for (int i = 0; i < 200 && obj.target == null; i++)
                {
                    server.ListenAsServer();
                    again.Communication(Net.node.stream, Net.now(), true);
                    Thread.Sleep(5);
                }
                Assert.Equal(new byte[] { 5, 6 }, bytes.buffer.Take(2));
                Assert.Equal("Drawer", obj.target);
                Assert.False(gone.CanRead); // the server closed its end of the node's first connection

                // one more small object is on its way, then a larger one: the node reads both, the larger whole
                server.ListenAsServer();
                drawer.target = "Drawer, Elevator, Analyzer";
                server.ListenAsServer();
                // The node must read the longer object whole, past the end of the earlier short
                // one.
                for (int i = 0; i < 200 && (string)obj.target != "Drawer, Elevator, Analyzer"; i++) { again.Communication(Net.node.stream, Net.now(), true); Thread.Sleep(5); }
                Assert.Equal("Drawer, Elevator, Analyzer", obj.target);
            }
            finally { server.Close(); client.Close(); again.Close(); }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        // a PACKET_UPDATE message as Net writes it: the data's bytes, or the object serialized after its length
        static byte[] Message(int code, byte[] data, string obj = null)
        {
            // A byte message is the op word, the code and the raw data. An object message puts a
            // 4-byte length before the serialized object.
            var ms = new MemoryStream();
            if (obj != null)
            {
                ms.Write(new byte[4], 0, 4);
                new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(ms, obj);
            }
            else ms.Write(data, 0, data.Length);
            byte[] m = new byte[8 + ms.Length];
            // For bytes the op word carries data length + 4. Four bytes of data give PACKET_UPDATE
            // | 8 in a 12-byte message.
            Maths.UNPACK4((int)Net.Op.PACKET_UPDATE | (obj != null ? 3 : data.Length + 4), m, 0);
            Maths.UNPACK4(code, m, 4);
            ms.ToArray().CopyTo(m, 8);
            // The object's length is the message minus the op, code and length words.
            if (obj != null) Maths.UNPACK4(m.Length - 12, m, 8);
            return m;
        }

        [Fact]
        public void ANodeReadsAPacketThatArrivesInPieces()
        {
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            var node = new Net();
            Net.Packet bytes = node.Let(Net.LOOK, 1, new byte[4], 0, 4);
            Net.Packet obj = node.Serialize(Net.LOOK, 2, null);
            Net.node = null;
            try
            {
                Assert.True(node.AsNode("robot", -1, IPAddress.Loopback.ToString(), ((IPEndPoint)peer.LocalEndpoint).Port, false));
                // A read waiting for the rest of a message fails after 3 s instead of hanging the
                // test.
                Net.node.socket.ReceiveTimeout = 3000;
                TcpClient server = peer.AcceptTcpClient();
                server.NoDelay = true;
                NetworkStream st = server.GetStream();
                // Takes in what the node sends on connecting, up to 256 bytes, before any message
                // is written.
                st.Read(new byte[256], 0, 256);
                // each message's first part, up to a cut in its header, code, length or data, is there when the node
                // reads; the rest comes a little later
                var messages = new (byte[] data, int cut, string text)[] {
                    (Message(1, new byte[] { 1, 2, 3, 4 }), 2, null), (Message(1, new byte[] { 5, 6, 7, 8 }), 6, null), (Message(1, new byte[] { 9, 10, 11, 12 }), 10, null),
                    (Message(2, null, "Drawer"), 10, "Drawer"), (Message(2, null, "Drawer, Elevator"), -2, "Drawer, Elevator") };
                foreach (var m in messages)
                {
                    // A negative cut counts from the end. For the last message, all but two bytes
                    // go first.
                    int cut = m.cut < 0 ? m.data.Length + m.cut : m.cut;
                    st.Write(m.data, 0, cut);
                    // The node must already hold the first part when it reads, so the cut really
                    // falls inside a message.
                    for (int i = 0; i < 200 && Net.node.socket.Available < cut; i++) Thread.Sleep(5);
                    // The rest is written 100 ms later on another thread, so the node's read has
                    // to wait for it.
                    var rest = new Thread(() => { Thread.Sleep(100); st.Write(m.data, cut, m.data.Length - cut); });
                    rest.Start();
                    node.Communication(Net.node.stream, Net.now(), true);
                    rest.Join();
                    // Data starts after the 8 bytes of op and code.
                    if (m.text == null) Assert.Equal(m.data.Skip(8), bytes.buffer.Take(4));
                    else Assert.Equal(m.text, obj.target);
                }
                server.Close();
            }
            finally { node.Close(); peer.Stop(); }
        }

        [Fact]
        public void BytesFromAnOffsetPassAnObjectTheNodeSkipsAgainAfterItReconnectsAndPacketsAreLetWhileTheServerRuns()
        {
            int port = FreePort();
            var server = new Net();
            var client = new Net();
            // The node has no LOOK for code 4, so it must pass this object by to reach code 5.
            server.Serialize(Net.SEND, 4, "Drawer");
            // s: 1 sends from offset 1, so the node gets 5 and 6 without the 9.
            server.Let(Net.SEND, 5, new byte[] { 9, 5, 6 }, s: 1);
            Net.Packet at = client.Let(Net.LOOK, 5, new byte[2], 0, 2);
            Net.node = null;
            try
            {
                Assert.True(server.AsServer(port, false));
                Assert.True(client.AsNode("robot", -1, IPAddress.Loopback.ToString(), port, false));
                Net.node.socket.ReceiveTimeout = 3000;
                // the node listens to the bytes only: it passes the object by and reads the bytes after it
                for (int i = 0; i < 200 && at.buffer[1] != 6; i++)
                {
                    server.ListenAsServer();
                    client.Communication(Net.node.stream, Net.now(), true);
                    Thread.Sleep(5);
                }
                Assert.Equal(new byte[] { 5, 6 }, at.buffer.Take(2));

                // the node connects again through the same Net: its first connection is closed, the bytes come on the new one
                NetworkStream first = Net.node.stream;
                Assert.True(client.AsNode("robot", -1, IPAddress.Loopback.ToString(), port, false));
                // A second AsNode on the same Net closes the connection it had.
                Assert.False(first.CanRead);
                Net.node.socket.ReceiveTimeout = 3000;
                // The marker byte is reset so the loop waits for a fresh delivery.
                at.buffer[1] = 0;
                for (int i = 0; i < 200 && at.buffer[1] != 6; i++)
                {
                    server.ListenAsServer();
                    client.Communication(Net.node.stream, Net.now(), true);
                    Thread.Sleep(5);
                }
                Assert.Equal(new byte[] { 5, 6 }, at.buffer.Take(2));

                // the server's loop runs on its own thread while the main thread lets more packets
                bool stop = false;
                System.Exception error = null;
                int passes = 0;
                // Errors are caught on the loop's thread and asserted on the main one.
                var loop = new Thread(() => { try { while (!stop) { server.ListenAsServer(); passes++; } } catch (System.Exception e) { error = e; } });
                loop.Start();
                for (int i = 0; i < 200 && passes == 0; i++) Thread.Sleep(5);
                // 20000 packets are let while the loop runs. The loop stops at the first error.
                for (int code = 100; code < 20100 && error == null; code++) server.Let(Net.LOOK, code, new byte[1], 0, 1);
                stop = true;
                Assert.True(loop.Join(5000));
                Assert.Null(error);
            }
            finally { server.Close(); client.Close(); }
        }

        [Fact]
        public void SysReturnsALongOutputWhole()
        {
            string result = null;
            // A background thread with a 10 s limit makes a hang fail the test instead of blocking
            // it.
            var run = new Thread(() => result = Editors.Sys("seq", "1 30000")) { IsBackground = true };
            run.Start();
            Assert.True(run.Join(10000));
            Assert.StartsWith("stderr:[ \n]\nstdout:[ 1\n2\n", result);
            Assert.EndsWith("\n29999\n30000\n]\n", result);
        }

        [Fact]
        public void EditorsTokenizerChronosContainersAndExtensions()
        {
            string dir = Path.Combine(persistent, "sub"), txt = Path.Combine(dir, "mesh.wrl"), bin = Path.Combine(dir, "v.bin");
            Assert.True(Editors.SaveText(txt, "shape = [ 1 2 3, 4.5 -1 0, ]\n\n[ 0, 1, 2, -1, 3, 4, 5, -1, ]\n{ a { b } c } d \"Drawer\" wheels 2"));
            Assert.True(Editors.FileExists(txt));
            // A missing text file loads as empty and, with true, is created.
            Assert.Equal("", Editors.LoadText(Path.Combine(dir, "none.txt"), true));
            Assert.True(Editors.FileExists(Path.Combine(dir, "none.txt")));
            Assert.True(Editors.Save(bin, new SerializableVector3[] { new Vector3(1f, 2f, 3f) }));
            Assert.Equal(new Vector3(1f, 2f, 3f), (Vector3)((SerializableVector3[])Editors.Load(bin))[0]);
            Assert.Null(Editors.Load(Path.Combine(dir, "none.bin")));

            var tk = new Tokenizer();
            Assert.True(tk.LoadFile(txt));
            tk.Begin();
            string s;
            Assert.False(tk.CheckedNext(out s, Token.Type.WORD));
            Assert.Equal("shape", s);
            Assert.True(tk.SkipTo("="));
            var points = new List<Vector3>();
            // The factor 2 scales x only: "1 2 3" gives (2, 2, 3), and "4.5 -1 0" gives (9, -1,
            // 0).
            Assert.True(tk.Parse(ref points, "[", "]", 2f));
            Assert.Equal(new[] { new Vector3(2f, 2f, 3f), new Vector3(9f, -1f, 0f) }, points);
            var ints = new List<int>();
            // Groups of three end at -1. With true, the second and third of each group swap: 0 1 2
            // becomes 0 2 1.
            Assert.True(tk.ParseN(3, -1, ref ints, "[", "]", true));
            Assert.Equal(new[] { 0, 2, 1, 3, 5, 4 }, ints);
            // The outer braces go, and the nested pair stays in the text.
            Assert.Equal("a { b } c ", tk.Between("{", "}", true));
            Assert.Equal(Token.Type.WORD, tk.Next().type);
            Assert.Equal("STRING:Drawer WORD:wheels INT:2", string.Join(" ", new[] { tk.Next(), tk.Next(), tk.Next() }.Select(t => t.type + ":" + t.value)));
            Assert.Equal(Token.Type.NULL, tk.Next().type);

            var c = new Chronos();
            int fired = 0;
            for (int i = 0; i < 8; i++) { Host.Frame(DT); if (c.Each(0.04f)) fired++; }
            Assert.Equal(3, fired);
            c = new Chronos();
            Assert.True(c.Charge(0.5f));
            Host.Frame(0.25f);
            Assert.True(c.CoolDown());
            Assert.Equal(0.5f, c.progress, 4);
            // Charge is false while a charge is under way.
            Assert.False(c.Charge(0.5f));
            var rt = new RandomTimer { min = 1f, max = 2f };
            Assert.True(rt.Test());
            Assert.False(rt.Test());

            var st = Containers.BuildStack(new[] { 1, 2, 3 });
            Assert.Equal(3, st.Pop());
            // FillStack keeps only the new items, with 5 on top. The 1 and 2 left after the pop
            // are gone.
            Assert.Equal(new[] { 5, 4 }, Containers.FillStack(st, new[] { 4, 5 }));
            Assert.Equal(new[] { 1, 2 }, Containers.BuildList(new[] { 1, 2 }));

            Assert.Equal("ab", "\"ab\"".Unquote());
            // "-" and "_" are dropped, then the backslash becomes a slash.
            Assert.Equal("ab/c", "a-b_\\c".CleanFrom("-_").CleanPath());
            Vector3 r = new Vector3(1f, 0f, 0f).Rotate(new Vector3(0f, 90f, 0f));
            Assert.Equal(-1f, r.z, 5);
            // Angles wrap into 0 to 360: 350 + 20 gives 10, and 0 - 10 gives 350.
            Assert.Equal(new Vector3(10f, 0f, 350f), new Vector3(350f, 0f, 0f).AddAngle(20f, 0f, -10f));
            // The point is clamped into the 4 × 2 rectangle: (5, -1) gives (4, 0).
            Assert.Equal(new Vector2(4f, 0f), new Rect(0f, 0f, 4f, 2f).GetClosestPointToPoint(new Vector2(5f, -1f)));
            // 0.2 × 255 = 51, which is hex 33.
            Assert.Equal("FF3300", new Color(1f, 0.2f, 0f).ToHex(false));
        }

        [Fact]
        public void TokenizerReadsEveryCharacterFindsOverlappingMarkersAndKeepsLongGroupsApart()
        {
            string txt = Path.Combine(persistent, "rules.wrl");
            Assert.True(Editors.SaveText(txt, "a=b; \n  c\nxaaab\n[ 0, 1, 2, 3, -1, 4, 5, 6, -1, ]"));
            var tk = new Tokenizer();
            Assert.False(tk.LoadFile(Path.Combine(persistent, "none.wrl")));
            Assert.False(new Texts(16).inject(Path.Combine(persistent, "none.wrl")));
            Assert.True(tk.LoadFile(txt));
            tk.Begin();
            // '=' and ';' are tokens of their own, and the indented line after a trailing space is read
            Assert.Equal(new[] { "a", "=", "b", ";", "c" }, Enumerable.Range(0, 5).Select(i => tk.Next().value));
            // the marker overlaps a partial match and ends its line
            Assert.True(tk.SkipTo("aab"));
            // a group of four before -1 is reported, not a crash
            var ints = new List<int>();
            Assert.True(tk.ParseN(3, -1, ref ints, "[", "]"));
            // Only the first three of the group of four are kept; the 3 is dropped.
            Assert.Equal(new[] { 0, 1, 2, 4, 5, 6 }, ints);
            Assert.Equal(Token.Type.NULL, tk.Next().type);

            var m = new RegexMatcher("[0-9]+|[a-z]+");
            // The match must start at the first character and returns its length: "ab" gives 2,
            // and "--ab" gives 0.
            Assert.Equal(2, m.Match("ab--"));
            Assert.Equal(0, m.Match("--ab"));
        }

        [Fact]
        public void VectorAndMeshExtensionsWorkOnWhatTheyAreGivenAndNestedTypesAreFoundByName()
        {
            Vector3 v = new Vector3(-2f, 0.5f, 3f);
            // Clamp changes v itself.
            v.Clamp(0f, 1f);
            Assert.Equal(new Vector3(0f, 0.5f, 1f), v);
            v.Clamp(new Vector3(0.25f, 0f, 0f), new Vector3(1f, 0.25f, 0.5f));
            Assert.Equal(new Vector3(0.25f, 0.25f, 0.5f), v);
            // a direction of length 2 still meets the plane y = 1
            Assert.Equal(new Vector3(0f, 1f, 0f), Vectors.LineToPlane(Vector3.zero, new Vector3(0f, 2f, 0f), Vector3.up, new Vector3(5f, 1f, 5f)));

            var part = new Mesh { name = "part Instance", vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.forward } };
            part.subMeshCount = 2;
            part.SetTriangles(new[] { 0, 1, 2 }, 0);
            part.SetTriangles(new[] { 0, 2, 3 }, 1);
            var copy = new Mesh();
            copy.Copy(part);
            Assert.Equal(2, copy.subMeshCount);
            // Copy keeps both submeshes and their triangles.
            Assert.Equal(new[] { 0, 2, 3 }, copy.GetTriangles(1));

            // three bones along a line from x = 2 to x = 4
            var arm = new Mesh { vertices = new[] { new Vector3(2f, 0f, 0f), new Vector3(3.5f, 1f, 0f) } };
            // The bones sit at x = 2, 3 and 4. The vertex at x = 3.5 lies half way between bones 1
            // and 2, and its y offset does not count.
            arm.SkinAlongLine(new Vector3(2f, 0f, 0f), new Vector3(4f, 0f, 0f), 3);
            BoneWeight[] bw = arm.boneWeights;
            Assert.Equal(0, bw[0].boneIndex0);
            Assert.Equal(1f, bw[0].weight0);
            Assert.Equal(1, bw[1].boneIndex0);
            Assert.Equal(2, bw[1].boneIndex1);
            Assert.Equal(0.5f, bw[1].weight1);

            // A nested type is found with dots, as written in code.
            Assert.Equal(typeof(Token.Type), Objects.GetType("TORDAZA.Token.Type"));
        }
    }
}
