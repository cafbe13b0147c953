/*
 * Runs a small TCP protocol in which a server accepts named nodes and both sides exchange packets
 * keyed by an integer code. Callers register a packet with Let or Serialize, which keep one
 * reusable Packet per code, with direction SEND to transmit it or LOOK to receive into it.
 * AsServer or AsNode starts a loop, on a worker thread when threaded, that does the XMM0 handshake
 * and calls Communication, which handles at most one incoming frame and then writes each due SEND
 * packet. A frame is a 4-byte head, with the Op in the upper 16 bits and a length in the lower 16,
 * then a 4-byte code and the payload. The sockets, the client node and the 4096-byte packet
 * scratch array are static, so every Net instance in a process shares them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Reflection;
using TORDAZA;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
namespace TORDAZA{
	public class Net
	{

		// Default port to the service
		public const int DEFAULT_PORT = 	20123;


		// NET Directions for packets
		public const int SEND = 		1;
		/// <summary>
		/// WRITE equals SEND and READ equals LOOK and LISTEN, so either name works as a Packet
		/// direction.
		/// </summary>
		public const int WRITE = 		1;
		public const int LISTEN = 		2;
		public const int LOOK = 		2;
		public const int READ =			2;

		// NET Operations for this simple protocol
		public enum Op
		{
			/// <summary>
			/// Op values use only the upper 16 bits so a 16-bit length can be ORed into the same
			/// head.
			/// </summary>
			ACCEPTED = 						0x0ABB0000,
			PACKET_UPDATE =					0x0A010000
		};

		
		public static TcpListener server=null;
		public static TcpClient socket=null;
		public static bool do_logging=false;


		/// <summary>
		/// Registering an existing code reuses and overwrites that code's Packet.
		/// </summary>
		private Dictionary<int, Packet> packets = new Dictionary<int, Packet>(64);

		/// <summary>
		/// Holds a payload as raw bytes in buffer, as a pinned struct or struct array copied
		/// through source, or, when n is -1, as an object sent with the BinaryFormatter.
		/// </summary>
		public class Packet{
			public static byte[] temp=new byte[32];

			/// <summary>
			/// Stamped by Let and Update; Communication sends a SEND packet only while time is at
			/// least the now it was given.
			/// </summary>
			public long 	time=0;
			public int		direction=0;
			public int 		code=0;
			public int		mask=-1;

			// The next two must be used in a mixed, one or another.
			// While the buffer is just raw array of bytes
			public byte[]		buffer=null;
			public int			s=0;
			public int			n=0; // available bytes to copy from. If n=-1 all is assumed

			// when structs are sent, source should be used and values does not accumulate in the buffer
			// but transmit perinstant what is in source
			public System.Runtime.InteropServices.GCHandle  handle;
			public object					target;
			public IntPtr 					source=System.IntPtr.Zero;

			public Packet(){
			}

			/// <summary>
			/// Unpins the previous struct before the packet is rebound; a Zero source stops Update
			/// and Read from copying through it.
			/// </summary>
			public void FreeSource(){
				if(source!=System.IntPtr.Zero){
					if(handle.IsAllocated){ // target==null
						handle.Free();
					}
					source=System.IntPtr.Zero;
				}
				target=null;
			}

			/// <summary>
			/// For a SEND packet bound to a struct, reloads the struct's current bytes so each send
			/// carries the latest values.
			/// </summary>
			public bool	Update(long now){
				time=now;
				// if direction is OUT copy data from source to Buffer
				if(direction==SEND && source!=System.IntPtr.Zero){
					Marshal.Copy(source, buffer, 0, n);
				}
				return true;
			}

			/// <summary>
			/// Writes n bytes with no prefix; the receiver takes the length from the frame head.
			/// </summary>
			public void	Write(NetworkStream stream){
				stream.Write(buffer, 0, n);
			}
			/// <summary>
			/// Waits for n bytes or end of stream, then copies them into the pinned struct so the
			/// caller's array sees the new values.
			/// </summary>
			public void	Read(NetworkStream stream){
				ReadFully(stream, buffer, n);
				if(source!=System.IntPtr.Zero) Marshal.Copy(buffer, 0, source, n);
			}

			// MUCH TIGHT WITHOUT SERIALIZING BUT LESS FLEXIBLE
			public void		Serialize(NetworkStream stream)
			{
				// The serialized object must fit in the 4096-byte packet array, since a
				// MemoryStream over a fixed array cannot grow; only UnauthorizedAccessException is
				// caught here.
				try
				{
					packet_stream.Position = 0;
					packet_stream.SetLength(0);
					binary_formatter.Serialize(packet_stream, target);
			        int n=(int)packet_stream.Length;
			        Maths.UNPACK4(n, temp, 0);
					stream.Write(temp, 0, 4);
					stream.Write(packet, 0, n);
				}catch(UnauthorizedAccessException){
					UnityEngine.Debug.Log("Exception streaming and Serializing on Net");
				}
			}
			public void		Deserialize(NetworkStream stream)
			{
				// Uses packet_stream and binary_formatter created by Net.Serialize, so the
				// receiving side must register the code with Serialize first.
				try
				{
					packet_stream.Position = 0;
					ReadFully(stream, temp, 4);
					int n=Maths.PACK4(temp, 0);
					packet_stream.SetLength( n );
					ReadFully(stream, packet, n);
					target=binary_formatter.Deserialize(packet_stream);
				}catch(UnauthorizedAccessException){
					UnityEngine.Debug.Log("Exception streaming and Serializing on Net");
				}
			}

		}
					
		/// <summary>
		/// Keyed by the node name's hash, so a reconnect under the same name reuses the entry.
		/// </summary>
		private Dictionary<int, Node> nodes = new Dictionary<int, Node>(16);

		/// <summary>
		/// last_disconnection is 0 while connected and holds the tick of the disconnect otherwise.
		/// </summary>
		public class Node{
			public TcpClient 		socket=null;
			public NetworkStream 	stream=null;
			public string name=null;
			public long  first_connection=0;
			public long  last_disconnection=0;
			public bool  accepted=false;
			public int	 mask=-1;
		}

		//----------------------------------------
		//----------------------------------------
		//----------------------------------------

		public Net(){
			// GetLocalIPAddress throws on a host without an IPv4 address, so construction fails
			// there.
			ip=GetLocalIPAddress();
		}
		public void Close(){
			if(server_thread!=null){
				server_thread.Abort();
			}
			if(client_thread!=null){
				client_thread.Abort();
			}
			if(server!=null){
				server.Stop ();
			}
			if(socket!=null){
				socket.Close ();
			}
		}
		//----------------------------------------


		// MAIN IP
		public static string ip;
		public static int port;
		//----------------------------------------

		public bool AsServer(int port=DEFAULT_PORT, bool threaded=true){
			// Without threaded, the listener is started here and the caller must call
			// ListenAsServer repeatedly itself.
			Net.port=port;
			ip=GetLocalIPAddress();

			if(threaded){
				server_thread = new Thread(new ThreadStart(ServerLoop));
				server_thread.Start();
			}else{
				server = new TcpListener(IPAddress.Any, port);
				server.Start();

			}

			return true;
		}

		//----------------------------------------
		//----------------------------------------

		public static string GetLocalIPAddress()
		{
		   // Returns the first IPv4 entry of the host's DNS record, skipping IPv6 ones.
		   IPHostEntry host;
		    host = Dns.GetHostEntry(Dns.GetHostName());
		    foreach (IPAddress ip in host.AddressList)
		    {
		        if (ip.AddressFamily == AddressFamily.InterNetwork)
		        {
		            return ip.ToString();
		        }
		    }
		    throw new Exception("Local IP Address Not Found!");

		}
		Thread server_thread;
		/// <summary>
		/// ListenAsServer returns true on every path, so this loop ends only when Close aborts the
		/// thread.
		/// </summary>
		public void ServerLoop(){
			server = new TcpListener(IPAddress.Any, port);
			server.Start();
			if(do_logging) Log("ready as server on ip "+ip+":"+port);
			UnityEngine.Debug.Log("server on");

			while(ListenAsServer());
		}

		// This is simple a way of getting buffers bound to a code, and sent on a stream
		// resetting the main buffer for the current code
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Packet Let(int dir, int code,  byte[] data, int s=0, int n=-1, int tomask=-1)
		{
			// n below 0 means the rest of data, e.g. 10 bytes with s=2 gives n=8; the bytes land
			// at buffer offset 0, and the buffer is replaced only when too short.
			Packet pack=null;
			if(packets.ContainsKey(code))
			{
				pack=packets[code];
			}
			else
			{
				pack = new Packet();
				packets.Add(code, pack);
			}

			if(n<0)n=data.Length-s;
			if(pack.buffer==null || pack.buffer.Length<n){
				pack.buffer=new byte[n+4];
			}
			Array.Copy(data, s, pack.buffer, 0, n);

			pack.s=s;
			pack.n=n;
			pack.code=code;
			pack.mask=tomask;
			pack.time=now ();
			pack.direction=dir;
			return pack;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Packet Let<T>(int dir, int code, T[] obj, int tomask=-1)
		where T:struct
		{
			// n is the marshalled size of one element times the count, e.g. 3 structs of 12 bytes
			// give 36; obj needs at least one element because the size comes from obj[0].
			Packet pack=null;
			if(packets.ContainsKey(code))
			{
				pack=packets[code];
			}
			else
			{
				pack = new Packet();
				packets.Add(code, pack);
			}

			pack.FreeSource();
			pack.handle = System.Runtime.InteropServices.GCHandle.Alloc(obj, System.Runtime.InteropServices.GCHandleType.Pinned);
			pack.source = pack.handle.AddrOfPinnedObject();
			pack.target=obj;

			int n=Marshal.SizeOf(obj[0])*obj.Length;

			if(pack.buffer==null || pack.n<n){
				pack.buffer=new byte[n];
			}
			Marshal.Copy(pack.source, pack.buffer, 0, n);

			pack.s=0;
			pack.n=n;
			pack.code=code;
			pack.mask=tomask;
			pack.time=now ();
			pack.direction=dir;
			return pack;
		}
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Packet Let(int dir, int code, object obj, int tomask=-1)
		{
			// Pinning requires a blittable object; n is its unmanaged size from Marshal.SizeOf.
			Packet pack=null;
			if(packets.ContainsKey(code))
			{
				pack=packets[code];
			}
			else
			{
				pack = new Packet();
				packets.Add(code, pack);
			}

			pack.FreeSource();
			pack.handle = System.Runtime.InteropServices.GCHandle.Alloc(obj, System.Runtime.InteropServices.GCHandleType.Pinned);
			pack.source = pack.handle.AddrOfPinnedObject();
			pack.target=obj;

			int n=Marshal.SizeOf(obj);

			if(pack.buffer==null || pack.n<n){
				pack.buffer=new byte[n];
			}
			Marshal.Copy(pack.source, pack.buffer, 0, n);

			pack.s=0;
			pack.n=n;
			pack.code=code;
			pack.mask=tomask;
			pack.time=now ();
			pack.direction=dir;
			return pack;
		}

		/// <summary>
		/// Scratch for the handshake, frame heads, SkipData and serialization alike.
		/// </summary>
		public static byte[] packet = new Byte[4096];
		public static MemoryStream packet_stream = null;
		public static BinaryFormatter binary_formatter = null;
		[MethodImpl(MethodImplOptions.Synchronized)]
		public Packet Serialize(int dir, int code, object obj, int tomask=-1){
			Packet pack=null;

			// initialize
			if(packet_stream==null){
				packet_stream = new MemoryStream(packet);
				packet_stream.Position = 0;
			}
			if(binary_formatter==null){
				binary_formatter = new BinaryFormatter();
				binary_formatter.Binder = new VersionDeserializationBinder(); 
			}


			if(packets.ContainsKey(code))
			{
				pack=packets[code];
			}
			else
			{
				pack = new Packet();
				packets.Add(code, pack);
			}

			// No pinning and no buffer: n=-1 makes Communication use Packet.Serialize and
			// Packet.Deserialize for this code.
			pack.FreeSource();
			pack.target=obj;
			pack.s=0;
			pack.n=-1; // serialization resize to srup th necesarry space
			pack.code=code;
			pack.mask=tomask;
			pack.time=now ();
			pack.direction=dir;
			return pack;
		}





		//----------------------------------------
		//----------------------------------------
		public sealed class VersionDeserializationBinder : SerializationBinder 
		{ 
		    /// <summary>
		    /// Looks typeName up in the executing assembly whatever assembly the stream names; an
		    /// empty name or a type IsDeclaredIn rejects throws SerializationException.
		    /// </summary>
		    public override Type BindToType(string assemblyName, string typeName)
		    { 
		       if (!string.IsNullOrEmpty(assemblyName) && !string.IsNullOrEmpty(typeName)) 
		       { 
		           Type typeToDeserialize = null; 
		           // For each assemblyName/typeName that you want to deserialize to
		           // a different type, set typeToDeserialize to the desired type. 
		           Assembly executing = Assembly.GetExecutingAssembly();
		           assemblyName = executing.FullName; 
		            // The following line of code returns the type. 
		           typeToDeserialize = Type.GetType(String.Format("{0}, {1}",
		                  typeName, assemblyName));
		           if (typeToDeserialize != null && IsDeclaredIn(typeToDeserialize, executing))
		               return typeToDeserialize; 
		       } 
		        throw new SerializationException("Type not allowed for deserialization: " + typeName);
		    } 

		    /// <summary>
		    /// Accepts types of the given assembly, primitives and string; arrays are judged by
		    /// element type and generics also need every type argument accepted.
		    /// </summary>
		    private static bool IsDeclaredIn(Type t, Assembly assembly)
		    {
		        if (t.IsArray)
		            return IsDeclaredIn(t.GetElementType(), assembly);
		        if (t.Assembly != assembly && !t.IsPrimitive && t != typeof(string))
		            return false;
		        if (t.IsGenericType)
		        {
		            foreach (Type arg in t.GetGenericArguments())
		            {
		                if (!IsDeclaredIn(arg, assembly))
		                    return false;
		            }
		        }
		        return true;
		    }
		}

		//----------------------------------------
		//----------------------------------------

		public bool AsNode(string node_name, int mask, string addr, int port=DEFAULT_PORT, bool threaded=true){

			// The static node is created once, so later calls rename and re-mask it; threaded mode
			// reenters this method unthreaded from ClientLoop.
			Net.port=port;
			server_ip=addr;
			ip=GetLocalIPAddress();

			if(node==null)
				node = new Node();

			node.name=node_name;
			node.last_disconnection=0;
			node.mask=mask;


			if(threaded){
				client_thread = new Thread(new ThreadStart(ClientLoop));
				client_thread.Start();
				return true;
			}

			// The TcpClient constructor connects synchronously and throws if it cannot.
			socket = new TcpClient(addr, port);

			if(socket.Connected){
				if(node.socket!=null) node.socket.Close();
				node.socket=socket;
				node.stream=socket.GetStream ();
				node.first_connection=now();

				// do HAND SHAKE
				string magic="XMM0xxxx"+node_name; // this 'xxxx' is for mask
				// Bytes 4 to 7 carry the mask most significant first, e.g. 0x01020304 becomes
				// 1,2,3,4.
				Byte[] data = System.Text.Encoding.ASCII.GetBytes(magic);
				data[4]=(byte)((mask>>24)&0xFF);
				data[5]=(byte)((mask>>16)&0xFF);
				data[6]=(byte)((mask>> 8)&0xFF);
				data[7]=(byte)((mask    )&0xFF);
				node.stream.Write (data, 0, data.Length);

				nodes[node_name.GetHashCode()]=node;
				return true;
			}
			return false;
		}
		Thread client_thread;
		public static string server_ip;
		public static Node node=null;

		public void ClientLoop(){
			if(do_logging) Log("As node "+node.name);
			AsNode(node.name, node.mask, server_ip, port, false);
			bool run=true;

			// A tick is 100 ns, so the 1000-tick gap polls about every 0.1 ms; Communication
			// always returns true, so run stays true.
			long last=now();
			int comm=0;
			while(run){
				long current=now();
				if(current-last>1000){
					last=current;
					if(do_logging) Log("comm "+comm);
					run=Communication(node.stream, current, true);
				}
			}
		}

		public static Texts log = new Texts(4096);
		public static long log_time=0;
		/// <summary>
		/// Clears the buffer once the counter passes 100, so at most 101 entries accumulate.
		/// </summary>
		public static void Log(string msg){
			log.ln("["+log_time+"]: "+msg);
			log_time++;
			if(log_time>100){
				log.reset ();
				log_time=0;
			}
		}

		//----------------------------------------
		//----------------------------------------
		public static long now(){
			return DateTime.UtcNow.Ticks;
		}


		//----------------------------------------
		//	SERVER SIDE FUNCTIONALITIES
		//----------------------------------------

		public bool ListenAsServer(){
			// Accepts at most one waiting client per call without blocking, then serves every
			// node.
			if(server.Pending ()){
				TcpClient lsocket= server.AcceptTcpClient();
				if(do_logging) Log("Client incoming");
				NetworkStream stream = lsocket.GetStream ();

				// The whole greeting is taken from one Read of up to 256 bytes; the name is
				// whatever followed the first 8.
				int n = stream.Read (packet, 0, 256);

				// More than 8 bytes ensures a non-empty name; any other greeting is closed without
				// a reply.
				if(n>8 && packet[0]=='X' && packet[1]=='M' && packet[2]=='M' && packet[3]=='0'){
					int mask=Maths.PACK4(packet, 4);
					string node_name=System.Text.Encoding.ASCII.GetString(packet, 8, n-8);


					int hash=node_name.GetHashCode();

					if(nodes.ContainsKey(hash)){
						Node node=nodes[hash];
						if(do_logging) Log("Client "+node.name+" reconnected");
						node.last_disconnection=0;
						node.mask=mask;
						// The old socket is closed and last_disconnection cleared so
						// CommunicateWithAll treats the node as connected again.
						node.socket.Close();
						node.socket=lsocket;
						node.stream=stream;
					}else{
						Node node=new Node();
						node.socket=lsocket;
						node.stream=stream;
						node.name=node_name;
						node.first_connection=now();
						node.mask=mask;
						nodes.Add(hash, node);
					}

					Maths.UNPACK4((int)Op.ACCEPTED, packet, 0);
					stream.Write (packet, 0, 4);
				}
				else{
					lsocket.Close();
				}
			}

			CommunicateWithAll();

			return true;
		}

		//----------------------------------------
		//----------------------------------------

		public void SkipData(NetworkStream s, int n){

			// Only the low 16 bits count, matching the head; an unknown head 0x0ABC0010 discards
			// 16 bytes.
			n=n&0xFFFF;
			while(n>0){
				int read=s.Read(packet, 0, Math.Min(n, packet.Length));
				if(read<=0)break;
				n-=read;
			}
		}

		// reads n bytes, however many reads they arrive in
		public static int ReadFully(NetworkStream s, byte[] buffer, int n){
			int got=0;
			while(got<n){
				int read=s.Read(buffer, got, n-got);
				if(read<=0)break;
				got+=read;
			}
			return got;
		}

		//----------------------------------------
		//----------------------------------------

		[MethodImpl(MethodImplOptions.Synchronized)]
		public bool Communication(NetworkStream s, long now, bool update_packets){

			// Both this method and the registrations are Synchronized on the instance, so packets
			// is not changed while iterated here.
			if(s==null){
				return true;
			}
			// Reads only when data is already waiting, and handles one frame per call.
			if(s.CanRead && s.DataAvailable){
				if(do_logging) Log("data available");
				int n = ReadFully(s, packet, 4);
				if(n==4){
					int head=Maths.PACK4(packet, 0);

					switch((Net.Op)(head&0xFFFF0000)){
					case Op.ACCEPTED:
							// Marks the static client node, not a node found from this stream.
							node.accepted=true;
						if(do_logging) Log("connection ACCEPTED");
						break;
					case Op.PACKET_UPDATE:
							ReadFully(s, packet, 4);
						int code=Maths.PACK4(packet, 0);

						Packet pk=null;
						if(do_logging) Log("PACKET_UPDATE from "+code);

						if(packets.ContainsKey(code)){
							pk=packets[code];
							if(do_logging) Log("packet recognized ");
						}
						// Assumes the sender used the same size; unregistered codes are skipped so
						// the stream stays aligned with the next frame.
						if(pk!=null && pk.direction==Net.LOOK){
							if(do_logging) Log("packet Read "+ (head&0xFFFF) );
							if(pk.n<0) pk.Deserialize(s); else pk.Read(s);
						}else if((head&0xFFFF)==3){ // a serialized packet (n=-1): its length comes first
							// Senders put n+4 in the head, so a serialized packet with n=-1
							// arrives as 3.
							ReadFully(s, packet, 4);
							SkipData(s, Maths.PACK4(packet, 0));
						}else{
							// The length includes the 4 code bytes already read: a 16-byte payload
							// arrives as 20 and 16 are skipped.
							SkipData(s, (head&0xFFFF)-4);
						}
						break;
					default: 
						if(do_logging) Log("Unknown Op "+head);
						SkipData(s, head);
						break;
					}
				}
			}

			// Update packets according to this COMM process
			// then, service writes to be sent
			foreach(KeyValuePair <int, Packet> pair in packets){
				Packet pack=pair.Value;

				if(update_packets)
					pack.Update(now);

				// CommunicateWithAll passes one now to every node, so packets stamped for the
				// first node stay due for the rest.
				if(pack.direction==SEND && pack.time>=now ){
					// The 8 head bytes go out before the payload because Serialize reuses the
					// packet array.
					Maths.UNPACK4(( (int)Op.PACKET_UPDATE) | (pack.n+4)   , packet, 0);
					Maths.UNPACK4(pack.code, packet, 4);
					if(do_logging) Log("write packet "+now );
					s.Write (packet, 0, 4+4);
					if(pack.n<0) pack.Serialize(s); else pack.Write(s);
				}
			}

			return true;
		}


		// returns true if the operation should be continued
		public bool CommunicateWithAll(){
			long now=Net.now();
			bool update_packets=true;

			foreach(KeyValuePair <int, Node> pair in nodes){
				Node node=pair.Value;

				// After 30,000,000 ticks (3 s) disconnected, the node is only logged as dead.
				if(node.last_disconnection==0){ // if not disconnected yet...
					if(!node.socket.Connected){
						if(do_logging) Log("Client "+node.name+" disconected.");
						node.last_disconnection=now;
					}else if(node.stream.DataAvailable){
					}
				}else if((now-node.last_disconnection)>30000000L){
					if(do_logging) Log("Client "+node.name+" is dead and is to remove!!!.");
				}

				if(node.socket.Connected){
					try{
						Communication(node.stream, now, update_packets);
					}catch(IOException){
						node.last_disconnection=now;
					}
				}

				// Only the first node triggers Update, so every node receives the same captured
				// bytes.
				update_packets=false;
			}

			return true;
		}
	}





	/// <summary>
	/// String-to-string SerializableDictionary whose constructor passes n to the base.
	/// </summary>
	[System.Serializable]
	public class StringsDictionary : SerializableDictionary<string, string>
	{
	    public StringsDictionary(int n) : base(n){}
	}




}
