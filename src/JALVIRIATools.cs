/*
 * Static helpers for a Unity game. They cover setters for UI Text and Image components, two ways
 * to read the current time from a web server, a reflection-based flattener that copies an object's
 * public fields to or from a string dictionary, and an encrypted save-file format.
 * Object2Dictionary is the flattener's entry point and recurses through Member2Dictionary, which
 * uses the array helpers for int, float, bool and string arrays. WriteStreamToPorongedFile writes
 * the save file and ReadToMemoryStream reads it back: a formatter-serialized int version and byte
 * count, followed by bytes encrypted by PorongaTheMemory and decrypted by UnPorongaTheMemory.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using System;
using System.Net;
using System.Threading;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;


namespace Balancity
{
	internal class JALVIRIATools
	{

		/// <summary>
		/// Does nothing when the object is null or has no Text component; the Image and
		/// translated-text setters use the same guard.
		/// </summary>
		static public void UIChangeText(GameObject go, string txt)
		{
			
			if (go == null)
			{
				return;
			}
			Text textComponent = go.GetComponent<Text>();
			if (textComponent)
			{
				textComponent.text = txt;
			}
		}


		static public void UIChangeUIText(Text uitxt, string txt)
		{
			uitxt.text = txt;
		}



		/// <summary>
		/// Shows the translation of the localization term, not the key itself.
		/// </summary>
		static public void UIChangeAndTranslateText(GameObject go, string key)
		{
			if (go == null)
			{
				return;
			}
			Text textComponent = go.GetComponent<Text>();
			if (textComponent)
			{
				textComponent.text = LocalizationManager.GetTermTranslation(key);

			}
		}

		static public void UIChangeImageSprite(GameObject go, Sprite s)
		{
			if (go == null)
			{
				return;
			}
			Image imageComponent = go.GetComponent<Image>();
			if (imageComponent)
			{
				imageComponent.sprite = s;
			}
		}


		/// <summary>
		/// Reads the time attribute from the body of a fixed time-service page. Returns
		/// DateTime.MinValue when the status is not OK. Network errors and the 3-second timeout are
		/// not caught here and reach the caller.
		/// </summary>
		static public DateTime GetNistTime()
		{
			DateTime dateTime = DateTime.MinValue;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(@"http://nist.time.gov/actualtime.cgi?lzbc=siqm9b");
			request.Method = "GET";
			request.Accept = "text/html, application/xhtml+xml, */*";
			request.UserAgent = "Mozilla/5.0 (compatible; MSIE 10.0; Windows NT 6.1; Trident/6.0)";
			request.ContentType = "application/x-www-form-urlencoded";
			request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
			request.Timeout = 3000;
			HttpWebResponse response = (HttpWebResponse)request.GetResponse();

			if (response.StatusCode == HttpStatusCode.OK)
			{
				StreamReader stream = new StreamReader(response.GetResponseStream());
				string html = stream.ReadToEnd();
				string time = System.Text.RegularExpressions.Regex.Match(html, @"(?<=\btime="")[^""]*").Value;
				// The value is divided by 1000 before being used as milliseconds, so it is read as
				// microseconds since the Unix epoch: 1500000000000000 becomes 1500000000000 ms. An
				// empty or non-numeric match makes Convert.ToInt64 throw.
				double milliseconds = Convert.ToInt64(time) / 1000.0;
				// The epoch DateTime has unspecified kind, which ToLocalTime treats as UTC.
				dateTime = new DateTime(1970, 1, 1).AddMilliseconds(milliseconds).ToLocalTime();

				Debug.Log("Date Time:" + dateTime + " miliseoncds:" + milliseconds);
			}

			return dateTime;
		}


		/// <summary>
		/// Uses only the HTTP Date header of the response, parsed in the fixed RFC 1123 form with
		/// invariant culture. On success it overwrites dateTime and returns true. On any exception
		/// it logs and returns false.
		/// </summary>
		static public bool GetNistTimeHttp(string url, ref DateTime dateTime)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Timeout = 3000;
				WebResponse response = request.GetResponse();
				string todaysDates = response.Headers["date"];
				// Because AssumeUniversal is given without AdjustToUniversal, the UTC header value
				// comes back converted to local time.
				dateTime = DateTime.ParseExact(todaysDates,
										"ddd, dd MMM yyyy HH:mm:ss 'GMT'",
										System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat,
										System.Globalization.DateTimeStyles.AssumeUniversal);

				// The epoch difference only feeds the log line.
				DateTime origin = new DateTime(1970, 1, 1);
				TimeSpan diff = dateTime.Subtract(origin);
				Debug.Log("Date Time:" + dateTime + " miliseoncds:" + diff.TotalMilliseconds);
				return true;
			}
			catch
			{
				Debug.Log("Date failed");
				return false;
			}
		}

		/// <summary>
		/// Adds one entry per element, keyed prefix[index], holding the element's ToString text.
		/// For example, prefix P.s with {3,5} adds P.s[0]=3 and P.s[1]=5. Dictionary.Add throws on
		/// an existing key, so a prefix may be flattened only once per dictionary.
		/// </summary>
		static void O2DReadArray<T>(T[] a, string prefix, Dictionary<string, string> d)
		{
			int idx = 0;
			foreach (var n in a)
			{
				d.Add(prefix + "[" + idx + "]", n.ToString());
				idx++;
			}
		}

		/// <summary>
		/// Reverse of O2DReadArray: fills the existing array in place for indices below count,
		/// parsing each prefix[index] entry by the array type. A missing key or a failed parse
		/// leaves that element unchanged. Keys at or past count are ignored, so the array never
		/// changes length.
		/// </summary>
		static void O2DWriteToArrayItem(object a, Type type, int count, string prefix, Dictionary < string, string > d)
		{
			for (int idx = 0 ; idx < count; ++idx)
			{
				string key = (prefix + "[" + idx + "]");
				string val;

				if (d.TryGetValue(key, out val))
				{
					Debug.Log(" Found Key(a): " + key + " setting to:" + val);
						
					if (type == typeof(int[]))
					{
						int v;
						if (Int32.TryParse(val, out v))
						{
							var ints = (a as int[]);
							ints[idx] = v;
						}
					}
					else if (type == typeof(float[]))
					{
						float v;
						if (float.TryParse(val, out v))
						{
							var floats = (a as float[]);
							floats[idx] = v;
						}
					}
					else if (type == typeof(bool[]))
					{
						bool v;
						if (Boolean.TryParse(val, out v))
						{
							var bools = (a as bool[]);
							bools[idx] = v;
						}

					}
					else if (type == typeof(string[]))
					{
						var strings = (a as string[]);
						strings[idx] = val;
					}

				}
			}
		}

		static bool IsSimpleType(Type t)
		{
			return (t == typeof(int) || t == typeof(float) || t == typeof(bool) || t == typeof(string));
		}


		static bool IsSimpleArrayType(Type t)
		{
			return (t == typeof(int[]) || t == typeof(float[]) || t == typeof(bool[]) || t == typeof(string[]));
		}

		/// <summary>
		/// Recursive worker: targetObject is the current value of targetFieldInfo on parentObject,
		/// and a leaf's key is parentName.fieldName. With readToDictionay true it adds entries to
		/// d. With false it looks entries up and writes the parsed values back into parentObject
		/// through the field info. Null values return early in both directions, so a field that is
		/// currently null is never restored from d.
		/// </summary>
		static void Member2Dictionary(object targetObject, System.Reflection.FieldInfo targetFieldInfo, object parentObject, string parentName, Dictionary<string, string> d, bool readToDictionay)
		{
			if (targetObject == null)
			{
				Debug.Log("Member2Dictionary - null object");
				return;
			}
			Type type = targetObject.GetType();
			if (type.IsArray)
			{

				if (!readToDictionay && IsSimpleArrayType(type))
				{
					Debug.Log("Write array of simple types");
					System.Array array = targetObject as System.Array;
					O2DWriteToArrayItem(targetObject, type, array.Length, parentName + "." + targetFieldInfo.Name, d);

				}
				else if (readToDictionay && type == typeof(int[]))
				{
					int[] array = targetObject as int[];

					O2DReadArray<int>(array, parentName + "." + targetFieldInfo.Name, d);
				}
				else if (readToDictionay && type == typeof(float[]))
				{
					float[] array = targetObject as float[];

					O2DReadArray<float>(array, parentName + "." + targetFieldInfo.Name, d);
				}
				else if (readToDictionay && type == typeof(bool[]))
				{
					bool[] array = targetObject as bool[];

					O2DReadArray<bool>(array, parentName + "." + targetFieldInfo.Name, d);
				}
				else if (readToDictionay && type == typeof(string[]))
				{
					string[] array = targetObject as string[];

					O2DReadArray<string>(array, parentName + "." + targetFieldInfo.Name, d);
				}
				else
				{
					// Any other array is walked as object[]; a value-type array of a type not
					// listed above fails this cast and is skipped. Each element's public fields
					// recurse with the prefix parent.field[index], for example Save.items[1].hp.
					object[] array = targetObject as object[];
					if (array == null || array.Length == 0)
					{
						Debug.Log("THIS IS A NULL ARRAY");
						return;
					}
					int idx = 0;
					foreach (var o in array)
					{
						if (o == null)
						{
							Debug.Log("null object in the array");
							// The index still advances past null elements so later keys keep
							// matching array positions.
							idx++;
							continue;
						}
						Type otype = o.GetType();
						var ms = otype.GetMembers();
						if (ms != null)
						{
							foreach (var m in ms)
							{
								switch (m.MemberType)
								{
									case (System.Reflection.MemberTypes.Field):
										{
											var fieldInfo = otype.GetField(m.Name);
											var aval = fieldInfo.GetValue(o);
											Member2Dictionary(aval, fieldInfo, o, parentName + "." + targetFieldInfo.Name + "[" + idx + "]", d, readToDictionay);

										}
										break;
									default:
										break;

								}
							}
						}
						idx++;
					}
				}
			}
			else if (IsSimpleType(type))
			{
				// Leaf key: an int field hp reached under Save.player becomes Save.player.hp. On
				// restore, a value that fails TryParse leaves the field as it was.
				string key = (parentName + "." + targetFieldInfo.Name);
				if (readToDictionay == true)
				{
					d.Add(key, targetObject.ToString());
					Debug.Log("> " + key + " = " + targetObject.ToString());
				}
				else
				{
					string readValue;
					if (d.TryGetValue(key, out readValue))
					{
						Debug.Log(" Found Key: " + key + " setting to:" + readValue);
						if (type == typeof(int))
						{
							int value;
							if (Int32.TryParse(readValue, out value))
							{
								targetFieldInfo.SetValue(parentObject, value);
							}
						}
						else if (type == typeof(float))
						{
							float value;
							if (float.TryParse(readValue, out value))
							{
								targetFieldInfo.SetValue(parentObject, value);
							}
						}
						else if (type == typeof(bool))
						{
							bool value;
							if (Boolean.TryParse(readValue, out value))
							{
								targetFieldInfo.SetValue(parentObject, value);
							}

						}
						else if (type == typeof(string))
						{
							targetFieldInfo.SetValue(parentObject, readValue);
						}
					}

				}
			}
			else if (type.IsEnum)
			{
				string key = (parentName + "." + targetFieldInfo.Name);
				if (readToDictionay == true)
				{
					d.Add(key, targetObject.ToString());
					Debug.Log("> " + key + " = " + targetObject.ToString());
				}
				else
				{
					string readValue;
					if (d.TryGetValue(key, out readValue))
					{
						Debug.Log(" Found Key: " + key + " setting to:" + readValue);
						object r;
						try
						{
							// Enums are stored as their ToString text and restored with
							// Enum.Parse; if parsing throws, the field is left unchanged.
							r = Enum.Parse(type, readValue);
						}
						catch (Exception)
						{
							return;
						}
						targetFieldInfo.SetValue(parentObject, r);
					}
				}
			}
			else
			{
				// Any other object acts as a container: each of its public fields recurses with
				// this field's name appended to the prefix, so the key mirrors the nesting depth.
				var ms = type.GetMembers();
				if (ms != null && ms.Length>0)
				{
					foreach (var m in ms)
					{
						switch(m.MemberType)
						{
							case (System.Reflection.MemberTypes.Field):
							{
								Debug.Log("+Checking member" + m.Name);
								var fieldInfo = type.GetField(m.Name);
								var aval = fieldInfo.GetValue(targetObject);
								Member2Dictionary(aval, fieldInfo, targetObject, parentName + "." + targetFieldInfo.Name, d, readToDictionay);

							}
							break;
							default:
							break;

						}
					}
				}
			}

		}

		/// <summary>
		/// Walks targetObject's public fields, keying each under baseName. Flattening and restoring
		/// must use the same baseName for the keys to match. targetObject must not be null, since
		/// GetType is called on it.
		/// </summary>
		static public void Object2Dictionary(object targetObject, string baseName, Dictionary<string,string> d, bool readToDictionay)
		{
			Type type = targetObject.GetType();
			var ms = type.GetMembers();
			Debug.Log(("Processing object:" + baseName + " read:"+ readToDictionay));
			foreach (var m in ms)
			{
				switch (m.MemberType)
				{
					case (System.Reflection.MemberTypes.Field):
						{
							Debug.Log("Field:" + m.Name);
							var fieldInfo = type.GetField(m.Name);
							var aval = fieldInfo.GetValue(targetObject);
							Member2Dictionary(aval, fieldInfo, targetObject, baseName, d, readToDictionay);
						}
						break;
					default:
						break;
				}
			}

		}


		/// <summary>
		/// Writes an int version and the encrypted length through BinaryFormatter, then the raw
		/// encrypted bytes. The whole memory stream is read from position 0, whatever its current
		/// position. Any exception is logged and reported as IOResultCode.ReadingError.
		/// </summary>
		static public IOResultCode WriteStreamToPorongedFile(string filename, int version, MemoryStream s)
		{
			try
			{
				using (FileStream fs = File.OpenWrite(filename))
				{
					BinaryFormatter formatter = new BinaryFormatter();
					formatter.Serialize(fs, version);
					byte[] byteArray = new byte[s.Length];
					s.Seek(0, SeekOrigin.Begin);
					s.Read(byteArray, 0, (int)s.Length);
					byte[] encryptArray = PorongaTheMemory(byteArray);
					formatter.Serialize(fs, encryptArray.Length);
					fs.Write(encryptArray, 0, encryptArray.Length);
				}
				return IOResultCode.Ok;
			}
			catch (Exception e)
			{
				Debug.LogError("Could not write data:" + e.Message);
				return IOResultCode.ReadingError;
			}
		}

		/// <summary>
		/// Reverses WriteStreamToPorongedFile: replaces memStream's contents with the decrypted
		/// bytes and rewinds it to 0 for the caller. When the file is absent, version is 0 and the
		/// result is FileNotFound. On any exception, including a non-int header or a decryption
		/// failure, version is 0 and the result is ErrorCheckingFile.
		/// </summary>
		static public IOResultCode ReadToMemoryStream(string filename, MemoryStream memStream, out int version)
		{
			try
			{
				if (File.Exists(filename))
				{
					using ( FileStream fs = File.OpenRead(filename))
					{
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Binder = new IntOnlyBinder();
						version = (int)formatter.Deserialize(fs);

						int encryptBufferSize = (int)formatter.Deserialize(fs);
						byte[] encrypt = new byte[encryptBufferSize];
						fs.Read(encrypt, 0, encryptBufferSize);
						byte[] byteArray = UnPorongaTheMemory(encrypt);
						memStream.SetLength(byteArray.Length);
						memStream.Write(byteArray, 0, byteArray.Length);
						memStream.Seek(0, SeekOrigin.Begin);
					}
				}
				else
				{
					version = 0;
					return IOResultCode.FileNotFound;
				}
				return IOResultCode.Ok;
			}
			catch (Exception e)
			{
				version = 0;
				Debug.LogError("Could not load progression data:" + e.Message);
				return IOResultCode.ErrorCheckingFile;
			}
		}

		/// <summary>
		/// Binder that accepts only System.Int32; any other type name throws
		/// SerializationException, which ReadToMemoryStream reports as ErrorCheckingFile.
		/// </summary>
		sealed class IntOnlyBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(int).FullName)
				{
					return typeof(int);
				}
				throw new SerializationException("Unexpected type in data file: " + typeName);
			}
		}

		/// <summary>
		/// Encrypts with TripleDES in ECB mode with PKCS7 padding, keyed by the 16-byte MD5 hash of
		/// a fixed passphrase. Padding always adds 1 to 8 bytes, so both 16 and 20 input bytes give
		/// 24 output bytes.
		/// </summary>
		public static byte[] PorongaTheMemory(byte[] iArray)
		{

			byte[] keyArray;
			MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
			keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
			hashmd5.Clear();
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			tdes.Key = keyArray;
			tdes.Mode = CipherMode.ECB;
			tdes.Padding = PaddingMode.PKCS7;
			ICryptoTransform cTransform = tdes.CreateEncryptor();
			byte[] resultArray = cTransform.TransformFinalBlock(iArray, 0, iArray.Length);
			tdes.Clear();
			return resultArray;
		}

		/// <summary>
		/// Must use the same key derivation, mode and padding as PorongaTheMemory to recover the
		/// original bytes.
		/// </summary>
		public static byte[] UnPorongaTheMemory(byte[] iArray)
		{
			byte[] keyArray;
			MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
			keyArray = hashmd5.ComputeHash(System.Text.Encoding.UTF8.GetBytes("ENCRYPTION_KEY_PLACEHOLDER"));
			hashmd5.Clear();
			TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
			tdes.Key = keyArray;
			tdes.Mode = CipherMode.ECB;
			tdes.Padding = PaddingMode.PKCS7;
			ICryptoTransform cTransform = tdes.CreateDecryptor();
			byte[] resultArray = cTransform.TransformFinalBlock(iArray, 0, iArray.Length);
			tdes.Clear();
			
			return resultArray;
		}

		/// <summary>
		/// Status codes returned by the file helpers; Ok is the zero value.
		/// </summary>
		public enum IOResultCode
		{
			Ok,
			ErrorCheckingFile,
			FileNotFound,
			ReadingError
		}
	}
}
