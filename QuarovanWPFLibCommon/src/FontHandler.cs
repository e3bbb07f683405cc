/*
 * Reads the OpenType or TrueType font file behind a WPF GlyphTypeface and builds a map from glyph
 * ids to their vertical-writing substitutes. CreateFontInfo runs Initialize. Initialize parses the
 * file header and each font's table directory, picks the font named by the '#' fragment of the
 * font URI and, if that font has a GSUB table, parses its script, feature and lookup lists into
 * the nested element classes. Each element class reads its fixed-size header through
 * StreamBlockReader, then seeks to its child tables by offsets relative to its own recorded start.
 * GetVertLayoutTable later walks the 'kana' script's 'vert' and 'vrt2' features, reads their
 * single-substitution subtables from a fresh stream, and caches the merged map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace Quarovan.WPFLib.Common
{
	public class FontHandler
	{
		/// <summary>
		/// Filled by the first successful GetVertLayoutTable call; maps an input glyph id to its
		/// substitute glyph id.
		/// </summary>
		public Dictionary<UInt32, UInt32> VertLayoutTable
		{
			get;
			private set;
		}
		/// <summary>
		/// Kept so GetLookupSubTable can open the font stream again after Initialize has finished.
		/// </summary>
		private GlyphTypeface _gtf;

		public FileHeaderElement FileHeader
		{
			get;
			private set;
		}
		public InnerFontInfo[] InnerFont
		{
			get;
			private set;
		}
		/// <summary>
		/// Selects the font inside a collection file; it comes from the font URI fragment and is 0
		/// when there is none.
		/// </summary>
		public Int32 FontIndex
		{
			get;
			private set;
		}

		/// <summary>
		/// Parsed GSUB table of the selected font; null when the font has none or the font index
		/// does not select a parsed font.
		/// </summary>
		public GSUBTableElement ActiveGSUB
		{
			get;
			private set;
		}

		/// <summary>
		/// Typeface情報からFontナビゲータを作成する
		/// </summary>
		public static FontHandler CreateFontInfo( Typeface tf )
		{
			// Returns null both for a null typeface and for one that WPF cannot resolve to a glyph
			// typeface.
			if( tf == null )
			{
				return null;
			}

			GlyphTypeface glyp = null;
			if( !tf.TryGetGlyphTypeface( out glyp ) )
			{
				return null;
			}

			return CreateFontInfo( glyp );
		}

		/// <summary>
		/// フォントを読み取りFontHandlerを作成する
		/// </summary>
		public static FontHandler CreateFontInfo( GlyphTypeface gtf )
		{
			if( gtf == null )
			{
				return null;
			}

			FontHandler instance = new FontHandler();
			// Initialize returns false only when the file signature is not recognised, so a font
			// without a usable GSUB still yields an instance whose ActiveGSUB is null.
			if( !instance.Initialize( gtf ) )
			{
				return null;
			}

			return instance;
		}
		/// <summary>
		/// Protected so that instances come only from CreateFontInfo, which runs Initialize before
		/// handing one out.
		/// </summary>
		protected FontHandler()
		{

		}
		protected Boolean Initialize( GlyphTypeface gtf )
		{
			_gtf = gtf;
			// Rewinds to byte 0 so the header is read from the start; the offsets read later are
			// positions within this same stream.
			Stream stream = gtf.GetFontStream();
			stream.Seek( 0, SeekOrigin.Begin );
			StreamBlockReader reader = StreamBlockReader.CreateReader( stream );

			FileHeader = FileHeaderElement.CreateElement( reader );
			if( !FileHeader.IsValid() )
			{
				return false;
			}

			InnerFont = InnerFontInfo.CreateElement( reader, FileHeader );

			// A font inside a collection carries its index as the URI fragment, so a URI ending in
			// '#1' splits into two parts and gives FontIndex 1, while a URI without '#' gives 0. A
			// fragment that is not an integer makes Int32.Parse throw.
			String[] index = gtf.FontUri.AbsoluteUri.Split( '#' );
			if( index.Length != 2 )
			{
				FontIndex = 0;
			}
			else
			{
				FontIndex = Int32.Parse( index[1] );
			}

			// Skips GSUB parsing when the directory parse failed (null array), the index is beyond
			// the fonts in the file, or the entry is missing; ActiveGSUB then stays null.
			if( InnerFont != null && FontIndex >= 0 && InnerFont.Length > FontIndex && InnerFont[FontIndex] != null )
			{
				TableDirectoryElement t = InnerFont[FontIndex].GetTableDirectory( "GSUB" );
				if( t != null )
				{
					// Exceptions thrown while parsing GSUB are not caught here and propagate out
					// of CreateFontInfo.
					ActiveGSUB = GSUBTableElement.CreateElement( reader, t );
				}
			}

			return true;
		}

		/// <summary>
		/// Opens a new reader on a fresh font stream on every call. Returns null for lookups that
		/// are not single substitution (type 1).
		/// </summary>
		public LookupSubTable01[] GetLookupSubTable( LookupTableElement lookup )
		{
			return LookupSubTable01.CreateElement( StreamBlockReader.CreateReader( _gtf.GetFontStream() ), lookup );
		}

		/// <summary>
		/// Merges the single-substitution mappings of every lookup referenced by the given features
		/// into dic. Existing keys are never overwritten, so the first feature and lookup that map
		/// a glyph win, and a feature listed more than once adds nothing new. Lookups with an
		/// out-of-range index, a type other than 1, or subtables without coverage are skipped.
		/// </summary>
		private void AddDicionary( List<FeatureRecordElement> list, Dictionary<UInt32, UInt32> dic )
		{
			if( list == null )
			{
				return;
			}

			foreach( FeatureRecordElement f in list )
			{
				foreach( Int64 l in f.LookupIndices )
				{
					// Lookup indices come from the font file; an index outside the lookup list
					// returns null and is skipped.
					LookupTableElement lt = ActiveGSUB.GetLookupTable( l );
					if( lt == null )
					{
						continue;
					}
					LookupSubTable01[] candidate = GetLookupSubTable( lt );
					if( candidate == null )
					{
						continue;
					}
					foreach( LookupSubTable01 c in candidate )
					{
						UInt32 subsitute;
						if( c == null || c.CoverageTable == null )
						{
							continue;
						}
						// Format 1 applies one delta to every covered glyph; for example, coverage
						// glyph 100 with DeltaValue -2 maps to 98.
						if( c.Format == 1 )
						{
							foreach( Int64 cv in c.CoverageTable )
							{
								if( !dic.TryGetValue( ( UInt32 )cv, out subsitute ) )
								{
									dic.Add( ( UInt32 )cv, ( UInt32 )( cv + c.DeltaValue ) );
								}
							}
						}
						else
						{
							// Any other format is treated as a substitute list parallel to the
							// coverage. The count is the smallest of GlyphCount and both array
							// lengths, so no index runs past either array.
							if( c.SubsituteTable == null )
							{
								continue;
							}
							Int64 count = Math.Min( c.GlyphCount, Math.Min( c.CoverageTable.Length, c.SubsituteTable.Length ) );
							for( Int32 i = 0; i < count; i++ )
							{
								if( !dic.TryGetValue( ( UInt32 )c.CoverageTable[i], out subsitute ) )
								{
									dic.Add( ( UInt32 )c.CoverageTable[i], ( UInt32 )c.SubsituteTable[i] );
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// After the first successful build, returns the cached map; the same instance is handed
		/// out every time, so changes made by a caller show up in later calls. Returns null,
		/// without caching, when there is no GSUB or no 'kana' script.
		/// </summary>
		public Dictionary<UInt32, UInt32> GetVertLayoutTable()
		{
			if( VertLayoutTable != null )
			{
				return VertLayoutTable;
			}
			if( ActiveGSUB == null )
			{
				return null;
			}

			// Only the 'kana' script record is consulted; vertical features of other scripts are
			// not read.
			ScriptRecordElement script = ActiveGSUB.GetScript( "kana" );
			if( script == null )
			{
				return null;
			}


			List<FeatureRecordElement> vert = ActiveGSUB.GetFeature( script, "vert" );
			List<FeatureRecordElement> vrt2 = ActiveGSUB.GetFeature( script, "vrt2" );

			// 'vert' is merged before 'vrt2', so where both substitute the same glyph, the 'vert'
			// result is kept.
			VertLayoutTable = new Dictionary<uint, uint>();
			AddDicionary( vert, VertLayoutTable );
			AddDicionary( vrt2, VertLayoutTable );

			return VertLayoutTable;
		}
		/// <summary>
		/// Parses the start of the file: either a 'ttcf' collection header with its font count and
		/// per-font offsets, or a single-font signature treated as one font at offset 0.
		/// </summary>
		public class FileHeaderElement
		{
			public static FileHeaderElement CreateElement( StreamBlockReader reader )
			{
				FileHeaderElement el = new FileHeaderElement();
				el.Analyse( reader );

				return el;
			}
			protected void Analyse( StreamBlockReader reader )
			{
				// Always reads 12 bytes. For a single font, only the tag is used afterwards.
				StreamDataBlock block1 = reader.GetDataBlock( 12 );
				Tag = block1.GetByteArray( 4 );
				Version = block1.GetUInt32();
				if( !IsValid() )
				{
					return;
				}
				// A single font has no collection offsets, so offset 0 makes InnerFontInfo read
				// the table directory from the file start.
				if( IsSingleFont() )
				{
					FontCount = 1;
					TableOffset = new Int64[] { 0 };
					return;
				}
				FontCount = block1.GetUInt32();
				// Counts above Int32.MaxValue / 4 are reset to 0 so that 4 * FontCount fits in an
				// Int32 block size; such a file then yields no inner fonts.
				if( FontCount > ( Int32.MaxValue / 4 ) )
				{
					FontCount = 0;
				}
				TableOffset = new Int64[FontCount];
				StreamDataBlock block2 = reader.GetDataBlock( ( Int32 )( 4 * FontCount ) );
				for( Int32 i = 0; i < FontCount; i++ )
				{
					TableOffset[i] = block2.GetUInt32();
				}
			}
			/// <summary>
			/// Accepts a 'ttcf' header only with version 0x00010000 or 0x00020000, or any of the
			/// three single-font signatures.
			/// </summary>
			public Boolean IsValid()
			{
				if( Tag == null && Tag.Length != 4 )
				{
					return false;
				}
				if( Tag[0] == 't' && Tag[1] == 't' && Tag[2] == 'c' && Tag[3] == 'f' )
				{
					if( Version == 0x00010000 || Version == 0x00020000 )
					{
						return true;
					}
				}
				else if( IsSingleFont() )
				{
					return true;
				}

				return false;
			}
			/// <summary>
			/// Matches the 0x00010000, 'OTTO' and 'true' signatures byte by byte.
			/// </summary>
			private Boolean IsSingleFont()
			{
				return ( Tag[0] == 0 && Tag[1] == 1 && Tag[2] == 0 && Tag[3] == 0 )
					|| ( Tag[0] == 'O' && Tag[1] == 'T' && Tag[2] == 'T' && Tag[3] == 'O' )
					|| ( Tag[0] == 't' && Tag[1] == 'r' && Tag[2] == 'u' && Tag[3] == 'e' );
			}

			public Byte[] Tag
			{
				get;
				private set;
			}
			public Int64 Version
			{
				get;
				private set;
			}
			public Int64 FontCount
			{
				get;
				private set;
			}
			public Int64[] TableOffset
			{
				get;
				private set;
			}
		}
		/// <summary>
		/// Holds the offset table and table directory of one font in the file.
		/// </summary>
		public class InnerFontInfo
		{
			/// <summary>
			/// Reads each font at its header offset. An exception while reading any font writes the
			/// exception to the console and discards the whole array by returning null.
			/// </summary>
			public static InnerFontInfo[] CreateElement( StreamBlockReader reader, FileHeaderElement header )
			{
				InnerFontInfo[] f = new InnerFontInfo[header.FontCount];
				for( Int32 i = 0; i < header.FontCount; i++ )
				{
					try
					{
						InnerFontInfo info = new InnerFontInfo();
						reader.Seek( header.TableOffset[i] );
						info.Analyse( reader );
						f[i] = info;

					}
					catch( Exception ex )
					{
						Console.WriteLine( ex.ToString() );
						return null;
					}
				}

				return f;
			}

			/// <summary>
			/// Reads the 12-byte offset table. The TableCount directory entries of 16 bytes each
			/// follow it directly, so they are read in order without seeking.
			/// </summary>
			protected void Analyse( StreamBlockReader reader )
			{
				MyOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 12 );
				Version = block.GetUInt32();
				TableCount = block.GetUInt16();
				SearchRange = block.GetUInt16();
				EntrySelector = block.GetUInt16();
				RangeShift = block.GetUInt16();
				TableDirectory = new TableDirectoryElement[TableCount];
				for( Int32 i = 0; i < TableCount; i++ )
				{
					TableDirectory[i] = TableDirectoryElement.CreateElement( reader );
				}
			}
			/// <summary>
			/// Case-sensitive linear search by four-character tag; returns the first match or null.
			/// </summary>
			public TableDirectoryElement GetTableDirectory( String name )
			{
				foreach( TableDirectoryElement t in TableDirectory )
				{
					if( t.TagString == name )
					{
						return t;
					}
				}

				return null;
			}

			public Int64 MyOffset
			{
				get;
				private set;
			}
			public Int64 Version
			{
				get;
				private set;
			}
			public Int64 TableCount
			{
				get;
				private set;
			}
			public Int64 SearchRange
			{
				get;
				private set;
			}
			public Int64 EntrySelector
			{
				get;
				private set;
			}
			public Int64 RangeShift
			{
				get;
				private set;
			}
			public TableDirectoryElement[] TableDirectory
			{
				get;
				private set;
			}
		}
		/// <summary>
		/// One 16-byte directory entry. Offset is absolute within the file stream, which is why the
		/// GSUB and name tables are reached by seeking straight to it.
		/// </summary>
		public class TableDirectoryElement
		{
			public static TableDirectoryElement CreateElement( StreamBlockReader reader )
			{
				TableDirectoryElement el = new TableDirectoryElement();
				StreamDataBlock block = reader.GetDataBlock( 16 );
				el.Analyse( block );
				return el;
			}
			protected void Analyse( StreamDataBlock block )
			{
				Tag = block.GetByteArray( 4 );
				CheckSum = block.GetUInt32();
				Offset = block.GetUInt32();
				Length = block.GetUInt32();
			}
			/// <summary>
			/// Built once from the four tag bytes and cached. A missing tag or one that is not four
			/// bytes gives the empty string, which is not cached, so the check repeats on each
			/// call.
			/// </summary>
			public string TagString
			{
				get
				{
					if( String.IsNullOrEmpty( _tagstring ) )
					{
						if( Tag == null || Tag.Length != 4 )
						{
							return _tagstring;
						}
						_tagstring = FontHandler.GetStringToAnsiByte( Tag );
					}

					return _tagstring;
				}
			}

			public Byte[] Tag
			{
				get;
				private set;
			}
			public Int64 CheckSum
			{
				get;
				private set;
			}
			public Int64 Offset
			{
				get;
				private set;
			}
			public Int64 Length
			{
				get;
				private set;
			}

			private String _tagstring = String.Empty;
		}

		/// <summary>
		/// Root of the parsed GSUB table; its three list offsets are relative to MyOffset, the
		/// table's position in the stream.
		/// </summary>
		public class GSUBTableElement
		{
			/// <summary>
			/// Returns null unless the directory entry is tagged 'GSUB'. Analyse must run before
			/// AnalyseInner, because the child lists seek from MyOffset and the offsets Analyse
			/// reads.
			/// </summary>
			public static GSUBTableElement CreateElement( StreamBlockReader reader, TableDirectoryElement table )
			{
				if( table.TagString != "GSUB" )
				{
					return null;
				}
				reader.Seek( table.Offset );
				GSUBTableElement el = new GSUBTableElement();
				el.Analyse( reader );
				el.AnalyseInner( reader );

				return el;
			}
			/// <summary>
			/// 10-byte header: a 4-byte version followed by three 16-bit offsets.
			/// </summary>
			protected void Analyse( StreamBlockReader reader )
			{
				MyOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 10 );
				Version = block.GetUInt32();
				ScriptListOffest = block.GetUInt16();
				FeatureListOffset = block.GetUInt16();
				LookupListOffset = block.GetUInt16();
			}
			/// <summary>
			/// Each list seeks to its own start, so the three could be read in any order.
			/// </summary>
			protected void AnalyseInner( StreamBlockReader reader )
			{
				ScriptList = ScriptListElement.CreateElement( reader, this );
				FeatureList = FeatureListElement.CreateElement( reader, this );
				LookupList = LookupListElement.CreateElement( reader, this );
			}

			public ScriptRecordElement GetScript( String name )
			{
				foreach( ScriptRecordElement s in ScriptList.ScriptRecord )
				{
					if( s.TagString == name )
					{
						return s;
					}
				}

				return null;
			}
			/// <summary>
			/// Collects features named name that are reachable from the script's default language
			/// system and then from every language-specific system. The same record can appear more
			/// than once when several systems list its index; indices outside the feature list are
			/// skipped.
			/// </summary>
			public List<FeatureRecordElement> GetFeature( ScriptRecordElement script, String name )
			{
				List<FeatureRecordElement> list = new List<FeatureRecordElement>();
				if( script.DefaultLangSysTable != null )
				{
					foreach( Int64 index in script.DefaultLangSysTable.FeatureIndices )
					{
						FeatureRecordElement f = GetFeature( index );
						if( f != null && f.TagString == name )
						{
							list.Add( f );
						}
					}
				}
				foreach( LangRecordElement l in script.LangRecord )
				{
					foreach( Int64 index in l.LangSysTable.FeatureIndices )
					{
						FeatureRecordElement f = GetFeature( index );
						if( f != null && f.TagString == name )
						{
							list.Add( f );
						}
					}
				}

				return list;
			}
			/// <summary>
			/// Searches the whole feature list, whatever the script.
			/// </summary>
			public List<FeatureRecordElement> GetFeature( String name )
			{
				List<FeatureRecordElement> list = new List<FeatureRecordElement>();
				foreach( FeatureRecordElement f in FeatureList.FeatureRecord )
				{
					if( f.TagString == name )
					{
						list.Add( f );
					}
				}

				return list;
			}
			/// <summary>
			/// Bounds-checked access: returns null instead of throwing for an index outside the
			/// list.
			/// </summary>
			public FeatureRecordElement GetFeature( Int64 index )
			{
				if( index < 0 || index >= FeatureList.FeatureRecord.Length )
				{
					return null;
				}
				return FeatureList.FeatureRecord[index];
			}
			public LookupTableElement GetLookupTable( Int64 index )
			{
				if( index < 0 || index >= LookupList.LookupTable.Length )
				{
					return null;
				}
				return LookupList.LookupTable[index];
			}

			public Int64 MyOffset
			{
				get;
				private set;
			}
			public Int64 Version
			{
				get;
				private set;
			}
			public Int64 ScriptListOffest
			{
				get;
				private set;
			}
			public Int64 FeatureListOffset
			{
				get;
				private set;
			}
			public Int64 LookupListOffset
			{
				get;
				private set;
			}
			public ScriptListElement ScriptList
			{
				get;
				private set;
			}
			public FeatureListElement FeatureList
			{
				get;
				private set;
			}
			public LookupListElement LookupList
			{
				get;
				private set;
			}
		}
		public class ScriptListElement
		{
			public static ScriptListElement CreateElement( StreamBlockReader reader, GSUBTableElement table )
			{
				reader.Seek( table.MyOffset + table.ScriptListOffest );
				ScriptListElement el = new ScriptListElement();
				el.Analyse( reader );

				return el;
			}
			protected void Analyse( StreamBlockReader reader )
			{
				// Script record offsets are relative to this position.
				MyOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 2 );
				RecordCount = block.GetUInt16();
				ScriptRecord = ScriptRecordElement.CreateElement( reader, this );
			}

			public Int64 MyOffset
			{
				get;
				private set;
			}
			public Int64 RecordCount
			{
				get;
				private set;
			}
			public ScriptRecordElement[] ScriptRecord
			{
				get;
				private set;
			}
		}
		public class ScriptRecordElement
		{
			/// <summary>
			/// Reads all 6-byte records first, while the reader still sits on the record array, and
			/// only then resolves each script table. AnalyseInner seeks away, so interleaving the
			/// two passes would read later records from the wrong place.
			/// </summary>
			public static ScriptRecordElement[] CreateElement( StreamBlockReader reader, ScriptListElement list )
			{
				ScriptRecordElement[] record = new ScriptRecordElement[list.RecordCount];
				for( Int32 i = 0; i < list.RecordCount; i++ )
				{
					ScriptRecordElement el = new ScriptRecordElement();
					el.Analyse( reader );
					record[i] = el;
				}

				foreach( ScriptRecordElement el in record )
				{
					el.AnalyseInner( reader, list );
				}

				return record;
			}
			protected void Analyse( StreamBlockReader reader )
			{
				MyOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 6 );
				Tag = block.GetByteArray( 4 );
				Offset = block.GetUInt16();
			}
			/// <summary>
			/// Script table offsets are relative to the script list start. The language records are
			/// read right after the 4-byte header, before seeking to the default language system,
			/// because they follow that header directly.
			/// </summary>
			protected void AnalyseInner( StreamBlockReader reader, ScriptListElement list )
			{
				reader.Seek( list.MyOffset + Offset );
				TableOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 4 );
				DefaultLangSysOffset = block.GetUInt16();
				LangSysCount = block.GetUInt16();

				LangRecord = LangRecordElement.CreateElement( reader, this );

				// An offset of 0 means there is no default language system; DefaultLangSysTable
				// then stays null, which GetFeature checks.
				if( DefaultLangSysOffset != 0 )
				{
					reader.Seek( TableOffset + DefaultLangSysOffset );
					DefaultLangSysTable = LangSysTableElement.CreateElement( reader );
				}
			}

			public string TagString
			{
				get
				{
					if( String.IsNullOrEmpty( _tagstring ) && Tag != null )
					{
						_tagstring = FontHandler.GetStringToAnsiByte( Tag );
					}

					return _tagstring;
				}
			}
			public Int64 MyOffset
			{
				get;
				private set;
			}
			public Byte[] Tag
			{
				get;
				private set;
			}
			public Int64 Offset
			{
				get;
				private set;
			}
			public Int64 TableOffset
			{
				get;
				private set;
			}
			public Int64 DefaultLangSysOffset
			{
				get;
				private set;
			}
			public Int64 LangSysCount
			{
				get;
				private set;
			}
			public LangRecordElement[] LangRecord
			{
				get;
				private set;
			}
			public LangSysTableElement DefaultLangSysTable
			{
				get;
				private set;
			}

			private String _tagstring = String.Empty;
		}
		public class LangRecordElement
		{
			/// <summary>
			/// Same two-pass order as the script records; each language system offset is relative
			/// to the owning script table's TableOffset.
			/// </summary>
			public static LangRecordElement[] CreateElement( StreamBlockReader reader, ScriptRecordElement table )
			{
				LangRecordElement[] el = new LangRecordElement[table.LangSysCount];
				for( Int32 i = 0; i < el.Length; i++ )
				{
					LangRecordElement l = new LangRecordElement();
					l.Analyse( reader );
					el[i] = l;
				}

				foreach( LangRecordElement l in el )
				{
					l.AnalyseInner( reader, table.TableOffset );
				}

				return el;
			}
			protected void Analyse( StreamBlockReader reader )
			{
				StreamDataBlock block = reader.GetDataBlock( 6 );
				Tag = block.GetByteArray( 4 );
				LangSysOffset = block.GetUInt16();

			}
			protected void AnalyseInner( StreamBlockReader reader, Int64 baseoffset )
			{
				reader.Seek( baseoffset + LangSysOffset );
				LangSysTable = LangSysTableElement.CreateElement( reader );
			}

			public string TagString
			{
				get
				{
					if( String.IsNullOrEmpty( _tagstring ) && Tag != null )
					{
						_tagstring = FontHandler.GetStringToAnsiByte( Tag );
					}

					return _tagstring;
				}
			}
			public Byte[] Tag
			{
				get;
				private set;
			}
			public Int64 LangSysOffset
			{
				get;
				private set;
			}
			public LangSysTableElement LangSysTable
			{
				get;
				private set;
			}


			private String _tagstring = String.Empty;
		}
		public class LangSysTableElement
		{
			public static LangSysTableElement CreateElement( StreamBlockReader reader )
			{
				LangSysTableElement el = new LangSysTableElement();
				el.Analyse( reader );

				return el;
			}
			/// <summary>
			/// 6-byte header followed by FeatureCount 16-bit indices into the GSUB feature list.
			/// </summary>
			protected void Analyse( StreamBlockReader reader )
			{
				StreamDataBlock block = reader.GetDataBlock( 6 );
				LookupOrder = block.GetUInt16();
				ReqFeautureIndex = block.GetUInt16();
				FeatureCount = block.GetUInt16();
				StreamDataBlock block2 = reader.GetDataBlock( ( Int32 )( 2 * FeatureCount ) );
				FeatureIndices = new Int64[FeatureCount];
				for( Int32 i = 0; i < FeatureCount; i++ )
				{
					FeatureIndices[i] = block2.GetUInt16();
				}
			}

			public Int64 LookupOrder
			{
				get;
				private set;
			}
			public Int64 ReqFeautureIndex
			{
				get;
				private set;
			}
			public Int64 FeatureCount
			{
				get;
				private set;
			}
			public Int64[] FeatureIndices
			{
				get;
				private set;
			}

		}
		public class FeatureListElement
		{
			public static FeatureListElement CreateElement( StreamBlockReader reader, GSUBTableElement table )
			{
				reader.Seek( table.MyOffset + table.FeatureListOffset );
				FeatureListElement el = new FeatureListElement();
				el.Analyse( reader );

				return el;
			}
			protected void Analyse( StreamBlockReader reader )
			{
				MyOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 2 );
				RecordCount = block.GetUInt16();
				FeatureRecord = FeatureRecordElement.CreateElement( reader, this );
			}

			public Int64 MyOffset
			{
				get;
				private set;
			}
			public Int64 RecordCount
			{
				get;
				private set;
			}
			public FeatureRecordElement[] FeatureRecord
			{
				get;
				private set;
			}
		}
		public class FeatureRecordElement
		{
			/// <summary>
			/// Two passes like the script records: read every 6-byte record, then seek to each
			/// feature table, whose offset is relative to the feature list start.
			/// </summary>
			public static FeatureRecordElement[] CreateElement( StreamBlockReader reader, FeatureListElement list )
			{
				FeatureRecordElement[] el = new FeatureRecordElement[list.RecordCount];
				for( Int32 i = 0; i < list.RecordCount; i++ )
				{
					FeatureRecordElement f = new FeatureRecordElement();
					f.Analyse( reader );
					el[i] = f;
				}

				foreach( FeatureRecordElement f in el )
				{
					f.AnalyseInner( reader, list.MyOffset );
				}

				return el;
			}
			protected void Analyse( StreamBlockReader reader )
			{
				StreamDataBlock block = reader.GetDataBlock( 6 );
				Tag = block.GetByteArray( 4 );
				Offset = block.GetInt16();
			}
			/// <summary>
			/// Feature table: a params value and a lookup count, followed by that many 16-bit
			/// indices into the lookup list.
			/// </summary>
			protected void AnalyseInner( StreamBlockReader reader, Int64 baseoffset )
			{
				reader.Seek( baseoffset + Offset );
				StreamDataBlock block1 = reader.GetDataBlock( 4 );
				Params = block1.GetUInt16();
				Int64 lookupCount = block1.GetUInt16();
				StreamDataBlock block2 = reader.GetDataBlock( ( Int32 )( 2 * lookupCount ) );
				LookupIndices = new Int64[lookupCount];
				for( Int32 i = 0; i < lookupCount; i++ )
				{
					LookupIndices[i] = block2.GetUInt16();
				}
			}

			public string TagString
			{
				get
				{
					if( String.IsNullOrEmpty( _tagstring ) && Tag != null )
					{
						_tagstring = FontHandler.GetStringToAnsiByte( Tag );
					}

					return _tagstring;
				}
			}
			public Byte[] Tag
			{
				get;
				private set;
			}
			public Int64 Offset
			{
				get;
				private set;
			}
			public Int64 Params
			{
				get;
				private set;
			}
			public Int64[] LookupIndices
			{
				get;
				private set;
			}

			private String _tagstring = String.Empty;
		}

		public class LookupListElement
		{
			public static LookupListElement CreateElement( StreamBlockReader reader, GSUBTableElement table )
			{
				reader.Seek( table.MyOffset + table.LookupListOffset );
				LookupListElement el = new LookupListElement();
				el.Analyse( reader );
				return el;
			}

			/// <summary>
			/// Reads every lookup offset from the contiguous array first, then seeks to each lookup
			/// table relative to the list start.
			/// </summary>
			protected void Analyse( StreamBlockReader reader )
			{
				MyOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 2 );
				LookupCount = block.GetUInt16();
				StreamDataBlock block2 = reader.GetDataBlock( ( Int32 )( 2 * LookupCount ) );
				Int64[] lookupOffset = new Int64[LookupCount];
				LookupTable = new LookupTableElement[LookupCount];

				for( Int32 i = 0; i < lookupOffset.Length; i++ )
				{
					lookupOffset[i] = block2.GetUInt16();

				}

				for( Int32 i = 0; i < lookupOffset.Length; i++ )
				{
					reader.Seek( MyOffset + lookupOffset[i] );
					LookupTable[i] = LookupTableElement.CreateElement( reader );
				}
			}

			public Int64 MyOffset
			{
				get;
				private set;
			}
			public Int64 LookupCount
			{
				get;
				private set;
			}
			public LookupTableElement[] LookupTable
			{
				get;
				private set;
			}
		}
		public class LookupTableElement
		{
			public static LookupTableElement CreateElement( StreamBlockReader reader )
			{
				LookupTableElement el = new LookupTableElement();
				el.Analyse( reader );
				return el;
			}
			/// <summary>
			/// Reads the lookup header and its subtable offsets, which are relative to MyOffset;
			/// the subtables themselves are read only on demand through LookupSubTable01.
			/// </summary>
			protected void Analyse( StreamBlockReader reader )
			{
				MyOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 6 );
				LookupType = block.GetUInt16();
				LookupFlag = block.GetUInt16();
				SubTableCount = block.GetUInt16();
				StreamDataBlock block2 = reader.GetDataBlock( ( Int32 )( SubTableCount * 2 ) );
				SubTableOffset = new Int64[SubTableCount];
				for( Int32 i = 0; i < SubTableCount; i++ )
				{
					SubTableOffset[i] = block2.GetUInt16();
				}
			}

			public Int64 MyOffset
			{
				get;
				private set;
			}
			public Int64 LookupType
			{
				get;
				private set;
			}
			public Int64 LookupFlag
			{
				get;
				private set;
			}
			public Int64 SubTableCount
			{
				get;
				private set;
			}
			public Int64[] SubTableOffset
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// Single-substitution subtable. Format 1 holds one delta for all covered glyphs; Format 2
		/// holds one substitute per coverage position. CoverageTable is flattened so that position
		/// i holds the glyph id at coverage index i.
		/// </summary>
		public class LookupSubTable01
		{
			/// <summary>
			/// Returns null for any lookup type other than 1, which AddDicionary treats as nothing
			/// to add.
			/// </summary>
			public static LookupSubTable01[] CreateElement( StreamBlockReader reader, LookupTableElement table )
			{
				if( table.LookupType != 1 )
				{
					return null;
				}

				LookupSubTable01[] el = new LookupSubTable01[table.SubTableCount];
				for( Int32 i = 0; i < el.Length; i++ )
				{
					reader.Seek( table.MyOffset + table.SubTableOffset[i] );
					LookupSubTable01 sub = new LookupSubTable01();
					sub.Analyse( reader );
					el[i] = sub;
				}

				return el;
			}
			/// <summary>
			/// Reads the format and coverage offset, then the format-specific fields, then seeks to
			/// the coverage table relative to the subtable start. For Format 2 the substitute array
			/// directly follows the 6-byte header, so it must be read before that seek.
			/// </summary>
			protected void Analyse( StreamBlockReader reader )
			{
				Int64 firstoffset = reader.CurrentPosition;
				Int64 coverageTableOffset = 0;
				StreamDataBlock block1 = reader.GetDataBlock( 6 );
				Format = block1.GetUInt16();
				coverageTableOffset = block1.GetUInt16();
				if( Format == 1 )
				{
					DeltaValue = block1.GetInt16();
				}
				else if( Format == 2 )
				{
					GlyphCount = block1.GetUInt16();
					StreamDataBlock block = reader.GetDataBlock( ( Int32 )( GlyphCount * 2 ) );
					SubsituteTable = new Int64[GlyphCount];
					for( Int32 i = 0; i < GlyphCount; i++ )
					{
						SubsituteTable[i] = block.GetUInt16();
					}
				}

				reader.Seek( firstoffset + coverageTableOffset );
				StreamDataBlock block2 = reader.GetDataBlock( 4 );
				Int64 coverageFormat = block2.GetUInt16();
				Int64 rangeCount = block2.GetUInt16();
				// Coverage format 1 is a plain glyph list, and the second field is its glyph
				// count; coverage formats other than 1 and 2 leave CoverageTable null, which
				// AddDicionary skips.
				if( coverageFormat == 1 )
				{
					CoverageTable = new Int64[rangeCount];
					StreamDataBlock block3 = reader.GetDataBlock( ( Int32 )( 2 * rangeCount ) );
					for( Int32 i = 0; i < rangeCount; i++ )
					{
						CoverageTable[i] = block3.GetUInt16();
					}
				}
				else if( coverageFormat == 2 )
				{
					// Each range record is three 16-bit values: Begin, End and the coverage index
					// of Begin.
					StreamDataBlock block = reader.GetDataBlock( ( Int32 )( 3 * 2 * rangeCount ) );
					CoverageRangeFormat[] range = new CoverageRangeFormat[rangeCount];
					Int64 maxIndex = 0;
					for( int i = 0; i < range.Length; i++ )
					{
						range[i] = new CoverageRangeFormat( block );
						if( maxIndex < range[i].LastIndex )
						{
							maxIndex = range[i].LastIndex;
						}
					}

					// Sized by the highest coverage index any range reaches; each range fills its
					// slots with consecutive glyph ids. For example, Begin 10, End 12 and Index 0
					// give Count 3, LastIndex 2 and entries 10, 11, 12 at positions 0 to 2.
					// Positions that no range covers stay 0.
					CoverageTable = new Int64[maxIndex + 1];
					for( int i = 0; i < range.Length; i++ )
					{
						for( int j = 0; j < range[i].Count; j++ )
						{
							CoverageTable[range[i].Index + j] = range[i].Begin + j;
						}
					}
				}
			}

			public Int64 Format
			{
				get;
				private set;
			}
			public Int64 GlyphCount
			{
				get;
				private set;
			}
			public Int64 DeltaValue
			{
				get;
				private set;
			}
			public Int64[] SubsituteTable
			{
				get;
				private set;
			}
			public Int64[] CoverageTable
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// Count and LastIndex are inclusive, so a range whose Begin equals End covers one glyph.
		/// </summary>
		public class CoverageRangeFormat
		{
			public CoverageRangeFormat( StreamDataBlock block )
			{
				Begin = block.GetUInt16();
				End = block.GetUInt16();
				Index = block.GetUInt16();
			}

			public Int64 Begin
			{
				get;
				private set;
			}
			public Int64 End
			{
				get;
				private set;
			}
			public Int64 Index
			{
				get;
				private set;
			}
			public Int64 Count
			{
				get
				{
					return End - Begin + 1;
				}
			}
			public Int64 LastIndex
			{
				get
				{
					return Index + Count - 1;
				}
			}

		}

		public class FontNameTableElement
		{
			/// <summary>
			/// Parses a 'name' table at its absolute directory offset; returns null for any other
			/// tag.
			/// </summary>
			public static FontNameTableElement CreateElement( StreamBlockReader reader, TableDirectoryElement table )
			{
				if( table.TagString != "name" )
				{
					return null;
				}
				FontNameTableElement el = new FontNameTableElement();
				reader.Seek( table.Offset );
				el.Analyse( reader );

				return el;
			}
			protected void Analyse( StreamBlockReader reader )
			{
				MyOffset = reader.CurrentPosition;
				StreamDataBlock block = reader.GetDataBlock( 6 );
				FormatSelector = block.GetUInt16();
				NameCount = block.GetUInt16();
				NameOffset = block.GetUInt16();

				NameRecord = NameRecordElement.CreateElement( reader, this );
			}
			public Int64 MyOffset
			{
				get;
				private set;
			}
			public Int64 FormatSelector
			{
				get;
				private set;
			}
			public Int64 NameCount
			{
				get;
				private set;
			}
			public Int64 NameOffset
			{
				get;
				private set;
			}
			public NameRecordElement[] NameRecord
			{
				get;
				private set;
			}
		}

		public class NameRecordElement
		{
			/// <summary>
			/// Seeks past the 6-byte header to the record array and reads every 12-byte record,
			/// then reads each string. Each string lies at table start + NameOffset + the record's
			/// Offset.
			/// </summary>
			public static NameRecordElement[] CreateElement( StreamBlockReader reader, FontNameTableElement table )
			{
				NameRecordElement[] el = new NameRecordElement[table.NameCount];
				reader.Seek( table.MyOffset + 6 );
				for( Int32 i = 0; i < table.NameCount; i++ )
				{
					NameRecordElement name = new NameRecordElement();
					name.Analyse( reader );
					el[i] = name;
				}

				foreach( NameRecordElement n in el )
				{
					n.AnalyseInner( reader, table );
				}

				return el;
			}
			protected void Analyse( StreamBlockReader reader )
			{
				StreamDataBlock block = reader.GetDataBlock( 12 );
				PlatformID = block.GetUInt16();
				EncodingID = block.GetUInt16();
				LanguageID = block.GetUInt16();
				NameID = block.GetUInt16();
				Length = block.GetUInt16();
				Offset = block.GetUInt16();
			}
			protected void AnalyseInner( StreamBlockReader reader, FontNameTableElement table )
			{
				reader.Seek( table.MyOffset + table.NameOffset + Offset );
				StreamDataBlock block = reader.GetDataBlock( ( Int32 )Length );
				Byte[] data = block.GetByteArray( ( Int32 )Length );
				StringData = String.Empty;

				// Only encoding IDs 1 and 10 are decoded, as big-endian two-byte units; other
				// encodings leave StringData empty.
				if( EncodingID == 1 || EncodingID == 10 )
				{
					StringData = FontHandler.GetStringToByte( data );
				}
			}

			public Int64 PlatformID
			{
				get;
				private set;
			}
			public Int64 EncodingID
			{
				get;
				private set;
			}
			public Int64 LanguageID
			{
				get;
				private set;
			}
			public Int64 NameID
			{
				get;
				private set;
			}
			public Int64 Length
			{
				get;
				private set;
			}
			public Int64 Offset
			{
				get;
				private set;
			}
			public String StringData
			{
				get;
				private set;
			}


		}


		/// <summary>
		/// Decodes big-endian 16-bit units, so bytes 0x00 0x41 give the char 0x0041. Null or
		/// odd-length input gives the empty string.
		/// </summary>
		public static string GetStringToByte( byte[] data )
		{
			if( data == null )
			{
				return string.Empty;
			}
			if( data.Length % 2 != 0 )
			{
				return string.Empty;
			}

			char[] ch = new char[data.Length / 2];
			for( int i = 0; i < ch.Length; i++ )
			{
				ch[i] = ( char )( ( data[i * 2] << 8 ) | ( data[i * 2 + 1] ) );
			}

			return new string( ch );
		}

		/// <summary>
		/// Widens each byte to one char, so the tag bytes of GSUB come back as "GSUB"; used for the
		/// four-byte table, script and feature tags.
		/// </summary>
		public static string GetStringToAnsiByte( Byte[] data )
		{
			if( data == null )
			{
				return string.Empty;
			}

			char[] ch = new char[data.Length];
			for( int i = 0; i < ch.Length; i++ )
			{
				ch[i] = ( char )data[i];
			}

			return new string( ch );
		}
	}
}
