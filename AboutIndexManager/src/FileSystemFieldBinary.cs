/*
 * Packs a file into one byte array: first a UTF-16 text header of ContentName, ContentSize and
 * LastUpdate lines ending in a blank line, then the raw content. The building constructors
 * assemble that array through SaveBinaryData, while fields read back from an index expose the
 * array stored in Lucene. Every reader finds the end of the header with HeaderLength and pulls
 * header values through GetIndexValue. The content itself is reached through Save, a temp copy
 * made by Path, Text (which parses and then deletes that copy), or a stream from GetInputStream.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AboutPlugin;
using AboutPlugin.Parsing;

namespace AboutIndexManager
{
	public class FileSystemFieldBinary:FileSystemField,IAboutBinaryFile
	{
		protected bool binary;
		protected byte[] binValue;
		public FileSystemFieldBinary()
		{

		}

		/// <summary>
		/// Redoes the store mapping after the base constructor; unlike the base, a non-indexed
		/// field maps to NOT_ANALYZED instead of NO.
		/// </summary>
		public FileSystemFieldBinary(Lucene.Net.Documents.Field field):base(field)
		{
			this.docField = field;
			this.create = false;
			if(field.IsCompressed())
			{
				this.store = DocumentField.FieldStore.COMPRESS;
			}
			else if(field.IsStored())
			{
				this.store = DocumentField.FieldStore.YES;
			}
			else
			{
				this.store = DocumentField.FieldStore.NO;
			}

			if(field.IsIndexed())
			{
				this.index = DocumentField.FieldIndex.ANALYZED;
			}
			else
			{
				this.index = DocumentField.FieldIndex.NOT_ANALYZED;
			}
		}

		/// <summary>
		/// v must hold no more than size bytes, because the content is copied into an array sized
		/// from size. A null filename leaves ContentName empty, and t is written in its default
		/// ToString form.
		/// </summary>
		public FileSystemFieldBinary(string n,byte[] v,string filename,DateTime t,int size,DocumentField.FieldStore s)
		{
			this.name = n;
			this.store = s;
			this.create = true;
			this.binary = true;

			if(filename==null)
			{
				filename = "";
			}

			string header = string.Format("ContentName:{0}\nContentSize:{1}\nLastUpdate:{2}\n\n",filename,size.ToString(),t.ToString());

			SaveBinaryData(header, size, v);
		}

		/// <summary>
		/// Reads the whole file at path. When filename is null the file's own name is used, and the
		/// header takes the size and last write time from the file system.
		/// </summary>
		public FileSystemFieldBinary(string n,string path, string filename,DocumentField.FieldStore s)
		{
			this.name = n;
			this.store = s;
			this.create = true;
			this.binary = true;

			System.IO.FileInfo fi = new System.IO.FileInfo(path);
			System.IO.FileStream fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read);

			if(filename==null)
			{
				filename = fi.Name;
			}

			string header = string.Format("ContentName:{0}\nContentSize:{1}\nLastUpdate:{2}\n\n",filename, fi.Length.ToString(),fi.LastWriteTime.ToString());

			SaveBinaryData(header, (int)fs.Length, fs);
			fs.Close();
		}

		/// <summary>
		/// Example: a header of 60 characters encodes to 120 UTF-16 bytes, so with size 1000
		/// binValue gets 1120 bytes, holding the header in bytes 0 to 119 and the content from byte
		/// 120.
		/// </summary>
		protected void SaveBinaryData(string header, int size, object data)
		{
			int binLength = size;

			System.IO.Stream ms = new System.IO.MemoryStream(System.Text.Encoding.Unicode.GetBytes(header));

			binLength = binLength + (int)ms.Length;//ヘッダ部分を足す
			binValue = new byte[binLength];

			//先にヘッダを配置
			ms.Read(binValue,0,(int)ms.Length);

			// data is either an open FileStream, read from its current position, or a byte array.
			System.IO.FileStream fs = data as System.IO.FileStream;
			if(fs!=null)
			{
				fs.Read(binValue,(int)ms.Length,size);
			}
			else
			{
				((byte[])data).CopyTo(binValue,(int)ms.Length);
			}
			ms.Close();
		}

		public int BinaryLength
		{
			get
			{
				if (create)
				{
					return binValue.Length;
				}
				else
				{
					return docField.GetBinaryLength();
				}
			}
		}

		public byte[] BinaryValue
		{
			get
			{
				if(this.create)
				{
					return binValue;
				}
				else
				{
					return docField.GetBinaryValue();
				}
			}
		}

		/// <summary>
		/// Scans byte by byte for the UTF-16 form of two newlines (four bytes) and returns the
		/// offset just past the first match, which is where the content starts. A result of 0 means
		/// no separator was found, and GetIndexValue, Path and GetInputStream then give up.
		/// </summary>
		protected virtual int HeaderLength
		{
			get
			{
				byte[] crlf = System.Text.Encoding.Unicode.GetBytes("\n\n");
				byte[] bin = this.BinaryValue;

				for(int i=0;i<bin.Length;i++)
				{
					bool findFlag = true;
					for(int j=0;j<crlf.Length;j++)
					{
						// Fails the match when fewer bytes remain than the separator's length, so
						// no read runs past the end of the array.
						if(bin.Length-i<crlf.Length)
						{
							findFlag = false;
							break;
						}
						if(bin[i+j]!=crlf[j])
						{
							findFlag = false;
							break;
						}
					}
					if(findFlag)
					{
						return i+crlf.Length;//CRLFの後からバイナリ
					}
				}
				return 0;
			}
		}

		/// <summary>
		/// Decodes only the header bytes and matches a line made of the name, optional spaces, a
		/// colon, a value and a newline; headerName goes into the pattern unescaped. Example: for
		/// ContentSize:1000 the trimmed result is 1000. A missing header, a missing line or an
		/// empty value all give an empty string.
		/// </summary>
		public virtual string GetIndexValue(string headerName)
		{
			int headerLength = this.HeaderLength;
			if(headerLength==0)
			{
				return "";
			}

			byte[] headerBin = this.BinaryValue;
			string header = System.Text.Encoding.Unicode.GetString(headerBin,0,headerLength);

			StringBuilder pattern = new StringBuilder(headerName);
			pattern.Append(@"\s*:(?'value'.*)\n");
			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(pattern.ToString(), System.Text.RegularExpressions.RegexOptions.Multiline|System.Text.RegularExpressions.RegexOptions.Compiled);

			System.Text.RegularExpressions.Match m = r.Match(header);

			if(m.Success)
			{
				string algorism = m.Groups["value"].Value;
				if(!String.IsNullOrEmpty(algorism))
				{
					return algorism.Trim();
				}
			}
			return "";
		}

		public string FileName
		{
			get
			{
				return GetIndexValue("ContentName");
			}
		}

		public int FileSize
		{
			get
			{
				string fileSize = GetIndexValue("ContentSize");
				int size=0;
				// A missing or unparsable size reads as 0.
				int.TryParse(fileSize, out size);

				return size;
			}
		}

		public DateTime LastUpdate
		{
			get
			{
				string date=GetIndexValue("LastUpdate");
				if (string.IsNullOrEmpty(date))
				{
					// A missing date falls back to the current time; a present one goes through
					// DateTime.Parse, which throws on text it cannot read.
					return DateTime.Now;
				}
				return DateTime.Parse(date);
			}
		}

		/// <summary>
		/// Each read writes the content afresh to the temp folder under the file part of the stored
		/// name, replacing any file of that name, and returns that path. It returns null when there
		/// is no header, no name or no file part.
		/// </summary>
		public string Path
		{
			get
			{
				int headerLength = this.HeaderLength;
				if(headerLength==0)
				{
					return null;
				}

				string fileName = this.FileName;
				if(String.IsNullOrEmpty(fileName))
				{
					return null;
				}

				byte[] bin = this.BinaryValue;
				if(bin==null)
				{
					return null;
				}

				string baseName = System.IO.Path.GetFileName(fileName);
				if(String.IsNullOrEmpty(baseName))
				{
					return null;
				}

				string tempFileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(),baseName);
				Save(tempFileName);
				return tempFileName;

			}
		}

		/// <summary>
		/// Writes everything after the header; when no header is found HeaderLength is 0 and the
		/// whole array is written.
		/// </summary>
		public void Save(string path)
		{
			System.IO.FileStream fs = new System.IO.FileStream(path,System.IO.FileMode.Create);
			byte[] bin = this.BinaryValue;

			if(bin!=null)
			{
				fs.Write(bin,this.HeaderLength,bin.Length-this.HeaderLength);
			}

			fs.Close();
		}

		/// <summary>
		/// Relies on Path to create the temp copy and deletes it after DocumentFilter.Parse
		/// returns, so each call leaves no copy behind.
		/// </summary>
		public string Text
		{
			get
			{

				string path = Path;
				if(String.IsNullOrEmpty(path))
				{
					return "";
				}
				if(!System.IO.File.Exists(path))
				{
					return "";
				}

				string text = DocumentFilter.Parse(path);
				System.IO.File.Delete(path);
				return text;
			}
		}

		public System.IO.Stream GetInputStream()
		{
			int headerLength = this.HeaderLength;
			if(headerLength==0)
			{
				return null;
			}

			String fileName = this.FileName;
			if (String.IsNullOrEmpty(fileName))
			{
				return null;
			}

			byte[] bin = this.BinaryValue;
			if (bin == null)
			{
				return null;
			}

			// Wraps the stored array from the end of the header onward, without copying the
			// content.
			return new System.IO.MemoryStream(bin,headerLength,bin.Length-headerLength);
		}
	}
}
