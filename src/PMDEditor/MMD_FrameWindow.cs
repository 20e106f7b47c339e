/*
 * Keeps a list of 16-bit values in ExpressionList and a grouping of bones into named nodes, and
 * converts both to and from a flat byte block. NodeList is the working form. ToBytes and ByteCount
 * rebuild the NodeName and BoneToNode lists from NodeList. FromBytes parses those lists and
 * rebuilds NodeList through CreateNodeList. The bone-entry count is stored as count minus one, so
 * an empty bone list is written as one default entry.
 */
#region using

using System;
using System.Collections.Generic;
using System.Windows.Forms;

#endregion

namespace PMDEditor
{
	internal class MMD_FrameWindow : BytesConvert
	{
		#region フィールド、プロパティ
		/// <summary>
		/// Cast to byte, so more than 255 entries wrap; ToBytes writes this count as a single byte.
		/// </summary>
		public byte ExpressionCount
		{
			get
			{
				return (byte)ExpressionList.Count;
			}
		}

		public List<UInt16> ExpressionList = new List<UInt16>();
		protected byte NodeNameCount
		{
			get
			{
				return (byte)NodeNameList.Count;
			}
		}
		/// <summary>
		/// Derived from NodeList on every ToBytes or ByteCount call; only FromBytes fills it
		/// directly from bytes.
		/// </summary>
		protected List<NodeName> NodeNameList = new List<NodeName>();
		protected byte BoneToNodeCount
		{
			get
			{
				return (byte)BoneToNodeList.Count;
			}
		}
		protected List<BoneToNode> BoneToNodeList = new List<BoneToNode>();
		/// <summary>
		/// Index 0 is an unnamed root node made by CreateNodeList; its bones are written with node
		/// byte 0 and its name is never stored.
		/// </summary>
		public List<FrameNode> NodeList = new List<FrameNode>();
		#endregion
		#region Construct
		public MMD_FrameWindow()
		{
		}
		#endregion
		#region method
		/// <summary>
		/// Deep copy through a byte round trip, so names pass through the 50-byte NodeName buffer
		/// and an empty bone list comes back as one entry of bone 0 in the root node.
		/// </summary>
		public MMD_FrameWindow( MMD_FrameWindow frame )
		{
			FromBytes( frame.ToBytes(),0 );
		}
		public void Clear()
		{
			ExpressionList.Clear();
			NodeNameList.Clear();
			BoneToNodeList.Clear();
			NodeList.Clear();
		}
		/// <summary>
		/// Builds the root plus one node per name, then appends each entry's bone to result[Node];
		/// a Node value greater than the name count throws out of range.
		/// </summary>
		protected List<FrameNode> CreateNodeList( List<NodeName> nameList , List<BoneToNode> toNodeList )
		{
			List< FrameNode > result = new List<FrameNode>();
			result.Add( new FrameNode() );
			int L = nameList.Count;
			for( int i = 0 ; i < L ; ++i )
			{
				FrameNode node = new FrameNode() ;
				node.Name = nameList[i].Name;
				result.Add( node );
			}
			L = toNodeList.Count ;
			for( int i = 0 ; i < L ; ++i )
			{
				int node = toNodeList[i].Node;
				result[ node ].BoneList.Add( toNodeList[i].Bone );
			}
			return result;
		}
		protected List<NodeName> GetNodeNameList( List<FrameNode> nodeList )
		{
			List<NodeName> result = new List<NodeName>();
			int L = nodeList.Count;
			 // Starts at 1 to skip the root node, which has no stored name.
			 for( int i = 1 ; i < L ; ++i )
			{
				NodeName node = new NodeName();
				node.Name = nodeList[i].Name;
				result.Add( node );
			}
			return result;
		}
		protected List<BoneToNode> GetBoneToNodeList( List<FrameNode> nodeList )
		{
			List< BoneToNode > result = new List<BoneToNode>();
			int L = nodeList.Count ; 
			for( int i = 0 ; i < L ; ++i )
			{
				int count = nodeList[i].BoneList.Count;
				for( int j = 0 ; j < count ; ++j )
				{
					BoneToNode toNode = new BoneToNode() ;
					// The list position becomes the node number, so positions above 255 wrap when
					// cast to byte.
					toNode.Node = (byte)i;
					toNode.Bone = (UInt16)nodeList[i].BoneList[j];
					result.Add( toNode );
				}
			}
			return result;
		}
		#endregion

		#region BytesConvert Member
		/// <summary>
		/// Counts 2 bytes per expression, 50 per name, 3 per bone entry and 3 count bytes; for
		/// example 1 expression, 2 named nodes and 3 bone entries give 2+100+9+3 = 114. It rebuilds
		/// the derived lists and adds the same placeholder as ToBytes so the two sizes agree.
		/// </summary>
		public int ByteCount
		{
			get
			{
				Int32 size = 0 ;
				int count = ExpressionList.Count ;
				for( int i = 0 ; i < count ; ++i )
				{
					size += 2 ;
				}
				NodeNameList = GetNodeNameList( NodeList ) ;
				BoneToNodeList = GetBoneToNodeList( NodeList );
				if( BoneToNodeCount == 0 )
				{
					BoneToNodeList.Add( new BoneToNode() );
				}
				count = NodeNameList.Count ;
				for( int i = 0 ; i < count ; ++i )
				{
					size+=NodeNameList[i].ByteCount;
				}
				count = BoneToNodeList.Count ;
				for( int i = 0 ; i < count ; ++i )
				{
					size+=BoneToNodeList[i].ByteCount;
				}
				return( size + 3 ) ;
			}
		}
		public byte[] ToBytes()
		{
			List<byte> buf = new List<byte>();
			buf.Add( ExpressionCount );
			int count = ExpressionList.Count ;
			for( int i = 0 ; i < count ; ++i )
			{
				buf.AddRange(BitConverter.GetBytes( ExpressionList[i] ) );
			}
			NodeNameList = GetNodeNameList( NodeList ) ;
			BoneToNodeList = GetBoneToNodeList( NodeList );
			buf.Add( NodeNameCount );
			count = NodeNameList.Count ;
			for( int i = 0 ; i < count ; ++i )
			{
				buf.AddRange( NodeNameList[i].ToBytes() );
			}
			if( BoneToNodeCount == 0 )
			{
				BoneToNodeList.Add( new BoneToNode() );
			}
			// Stored as count minus one to match the +1 in FromBytes; the placeholder above keeps
			// this from underflowing, so no entries are written as byte 0 plus one default entry.
			buf.Add( (byte)( BoneToNodeCount - 1 ) );
			count = BoneToNodeList.Count ;
			for( int i = 0 ; i < count ; ++i )
			{
				buf.AddRange( BoneToNodeList[i].ToBytes() );
			}
			return buf.ToArray() ;
		}
		/// <summary>
		/// Reads sections in the order ToBytes writes them, moving index past each; bytes must hold
		/// the whole block from startIndex or indexing throws.
		/// </summary>
		public void FromBytes(byte[] bytes, int startIndex)
		{
			int index = startIndex;
			int count = bytes[index];
			index += 1;
			ExpressionList.Clear();
			for( int i = 0 ; i < count ; ++i )
			{
				UInt16 name = BitConverter.ToUInt16( bytes, index );
				index += 2 ;
				ExpressionList.Add( name );
			}
			count = bytes[ index ] ;
			index += 1 ;
			NodeNameList.Clear();
			for( int i = 0 ; i < count ; ++i )
			{
				NodeName name = new NodeName() ;
				name.FromBytes( bytes, index ) ;
				index += name.ByteCount ;
				NodeNameList.Add( name );
			}
			// The stored value is one less than the entry count, so a stored 2 means 3 entries
			// follow.
			count = bytes[ index ] + 1 ;
			index += 1 ;
			BoneToNodeList.Clear();
			for( int i = 0 ; i < count ; ++i )
			{
				BoneToNode toNode = new BoneToNode();
				toNode.FromBytes( bytes , index );
				index += toNode.ByteCount ;
				BoneToNodeList.Add( toNode );
			}
			NodeList = CreateNodeList( NodeNameList, BoneToNodeList );
		}
		#region class NodeName
		protected class NodeName : BytesConvert
		{
			protected byte[] m_name = new byte[NameBytes];
			private const int NameBytes = 50;
			public string Name
			{
				get
				{
					return BytesStringProc.GetString( m_name, 10 ) ;
				}
				set
				{
					BytesStringProc.SetString( m_name, value  + "\n", 0, 253 ) ;
				}
			}
			public int ByteCount
			{
				get
				{
					return NameBytes;
				}
			}
			public byte[] ToBytes()
			{
				List<byte> buf = new List<byte>();
				buf.AddRange( m_name );
				return buf.ToArray() ;
			}
			public void FromBytes(byte[] bytes, int startIndex)
			{
				Array.Copy( bytes, startIndex , m_name , 0 , NameBytes ) ;
			}
		}
		#endregion
		#region struct BoneToNode
		protected struct BoneToNode : BytesConvert
		{
			public UInt16 Bone;
			public byte Node;
			public int ByteCount
			{
				get
				{
					return 3;
				}
			}
			public byte[] ToBytes()
			{
				List<byte> buf = new List<byte>();
				// BitConverter uses the machine's byte order for the 16-bit bone value, followed
				// by the one node byte.
				buf.AddRange( BitConverter.GetBytes( Bone ) );
				buf.Add( Node );
				return buf.ToArray();
			}
			public void FromBytes(byte[] bytes, int startIndex)
			{
				int index = startIndex;
				Bone = BitConverter.ToUInt16( bytes, index );
				index += 2 ;
				Node = bytes[index];
			}
		}
		#endregion
		#region class FrameNode
		internal class FrameNode
		{
			public string Name;
			public List<int> BoneList = new List<int>();
			public FrameNode()
			{
			}
			public FrameNode( FrameNode node )
			{
				Name = node.Name;
				BoneList.Clear();
				int count = node.BoneList.Count ;
				for( int i = 0 ; i < count ; ++i )
				{
					BoneList.Add( node.BoneList[i] );
				}
			}
		}
		#endregion
		#endregion
	}

}
