/*
 * Converts GRIB2 data into area-limited output files. It either reuses an already converted CSV or
 * walks a GRIB2 file record by record. Both readers take their inputs from static Core_* fields
 * and reset the shared log builder and section 4 counter. Each loop pass reads sections 0–1 and
 * 2–3 only when the previous peek said a new message or grid starts, always reads sections 4–7,
 * then peeks ahead to choose what the next pass reads. Records selected through SELECT_OUT are
 * converted and written. The Core_* wrappers store their arguments in static fields and run a
 * worker through RunParallelGRIBCore, which swaps the current directory around the call.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using System.Runtime.CompilerServices;

namespace Grib2Tools
{
	public static partial class clsGRIBCore
	{
		#region "GRIB Core Process"

		#region GRIB2 DataFile Read

		/// <summary>
		/// Reads its inputs from static fields rather than parameters. Returns 0 on success, -1 or
		/// -2 when time or header setup fails, -1 when the CSV write fails (the writer's
		/// ERROR_CODE), and -1 (error 9120) or -9999 (error 9050) on an exception.
		/// </summary>
		public static int Read_GRIB2_DataFileTMKEIDOCore()
		{
			// The method takes no parameters, so callers must set every
			// Core_Read_GRIB2_DataFileTMKEIDO_* field before calling it; the values are copied
			// into locals so defaults filled in below do not change the fields.
			string aInFile = Core_Read_GRIB2_DataFileTMKEIDO_InFileCore;
			string aOutFile = Core_Read_GRIB2_DataFileTMKEIDO_OutFileCore;
			int aSkipCnt = Core_Read_GRIB2_DataFileTMKEIDO_SkipCntCore;
			double aIdo_Start = Core_Read_GRIB2_DataFileTMKEIDO_Ido_Start;
			double aKeido_Start = Core_Read_GRIB2_DataFileTMKEIDO_Keido_Start;
			double aIdo_End = Core_Read_GRIB2_DataFileTMKEIDO_Ido_End;
			double aKeido_End = Core_Read_GRIB2_DataFileTMKEIDO_Keido_End;
			// Starts at 1, so the CSV branch writes with selection 1; the GRIB2 branch replaces it
			// on each loop pass.
			int wSelectOut = 1;

			int i;

			int[] aIDO_xIndex_No;
			int[] aKEIDO_yIndex_No;

			// A name containing ".CSV" or ".csv" after its first character takes this branch;
			// every other name goes to the GRIB2 reader.
			if (aInFile.IndexOf(".CSV") > 0 || aInFile.IndexOf(".csv") > 0)
			{
				// Both bounds equal to zero mean that no area was requested, so the full grid
				// extent is used, by the index scan below as well.
				if (aIdo_Start == 0 & aIdo_End == 0)
				{
					aIdo_Start = gIdo_Start;
					aIdo_End = gIdo_End;
				}
				if (aKeido_Start == 0 & aKeido_End == 0)
				{
					aKeido_Start = gKeido_Start;
					aKeido_End = gKeido_End;
				}

				try
				{
					// The array is never filled; it only makes the foreach run gIdo_Cnt times
					// while i indexes gIdo_XYData alongside it.
					aIDO_xIndex_No = new int[gIdo_Cnt];
					// The scan treats gIdo_XYData as descending and keeps the last index whose
					// value is still at or above the start. Example: values 45, 44, 43 with start
					// 43.5 give index 1. If the first value is already below the start, the index
					// stays 0.
					GRIB2_IdoS_IndexNo = 0;
					i = 0;
					foreach (int aIdo_IDNo in aIDO_xIndex_No)
					{
						if (gIdo_XYData[i] >= aIdo_Start)
						{
							GRIB2_IdoS_IndexNo = i;
						}
						else
						{
							break;
						}

						i += 1;
					}

					// Defaults to the last index, so the whole tail is kept when every value
					// qualifies. The 1e-9 slack keeps a grid value equal to the end bound.
					// Example: values 45, 44, 43 with end 44 give index 1.
					GRIB2_IdoE_IndexNo = gIdo_Cnt - 1;
					i = 0;
					foreach (int aIdo_IDNo in aIDO_xIndex_No)
					{
						if (gIdo_XYData[i] >= aIdo_End - 0.000000001)
						{
							GRIB2_IdoE_IndexNo = i;
						}
						else
						{
							break;
						}

						i += 1;
					}

					// Longitude is scanned the other way, as ascending: it keeps the last index at
					// or below the start. Example: values 130, 131, 132 with start 130.5 give
					// index 0.
					aKEIDO_yIndex_No = new int[gKeido_Cnt];
					GRIB2_KeidoS_IndexNo = 0;
					i = 0;
					foreach (int aKeido_IDNo in aKEIDO_yIndex_No)
					{
						if (gKeido_XYData[i] <= aKeido_Start)
						{
							GRIB2_KeidoS_IndexNo = i;
						}
						else
						{
							break;
						}

						i += 1;
					}

					// Mirrors the latitude end scan with +1e-9 slack; the default is the last
					// index.
					GRIB2_KeidoE_IndexNo = gKeido_Cnt - 1;
					i = 0;
					foreach (int aKeido_IDNo in aKEIDO_yIndex_No)
					{
						if (gKeido_XYData[i] <= aKeido_End + 0.000000001)
						{
							GRIB2_KeidoE_IndexNo = i;
						}
						else
						{
							break;
						}

						i += 1;
					}
				}
				catch (Exception)
				{
					// Reached, for example, when gIdo_XYData or gKeido_XYData holds fewer entries
					// than its count field, since i then indexes past the array.
					ERROR_CODE = 9120;
					return -1;
				}

				// Record index 0 is passed because a converted file is handled as a single record.
				// A nonzero result is the writer's own -1, with its ERROR_CODE.
				int wResult = Write_GRIB2_DataTMKEIDO(aOutFile, aIdo_Start, aKeido_Start, aIdo_End, aKeido_End, 0, wSelectOut);

				if (wResult != 0)
				{
					return wResult;
				}

				// Runs only after a successful write, because a failed write has already returned.
				System.GC.Collect();

				return wResult;
			}
			else
			{
				try
				{
					// A new builder per call drops any earlier log text; the section readers and
					// this loop append to it.
					clsGrib2Control.GRIB2LOG_DATA = new System.Text.StringBuilder();

					//------------- Initialize the GRIB2 Read Start -------------
					bool wGribExt = clsGrib2Control.GRIB2_Initialize(aInFile);
					// Each failure below closes the file before throwing. The catch at the end
					// turns every throw into ERROR_CODE 9050 and -9999, so callers never see the
					// message text.
					if (wGribExt == false)
					{
						//-- File is not valid --
						clsGrib2Control.GRIB2_CloseFile();
						throw new System.ApplicationException("Grib2 data type to find end of types");
					}

					if (clsGrib2Control.raf == null)
					{
						clsGrib2Control.GRIB2_CloseFile();
						throw new System.ApplicationException("Grib2 called without file");
					}

					// When initialization leaves the stream more than four bytes in, it steps back
					// four and requires the section 8 reader to succeed there before any record is
					// read.
					if (clsGrib2Control.raf.Position > 4L)
					{
						clsGrib2Control.raf.Seek(clsGrib2Control.raf.Position - 4L, System.IO.SeekOrigin.Begin);// End Of File Check
						bool wResult = Grib2Section8.Read_Section8(clsGrib2Control.raf);
						if (wResult == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find end of record");
						}
					}

					// wReadCnt is the zero-based record index. The two flags decide whether the
					// next pass begins with sections 0–1 and 2–3; both are true for the first
					// record.
					int wReadCnt = 0;
					bool wNextSec0 = true;
					bool wNextSec2 = true;

					// Resetting the count makes SELECT_OUT lookups start at entry 0 for this file.
					clsGrib2Control.SECTION4_COUNTS = 0;

					//---- Read Buffer ----

					while (!(clsGrib2Control.raf.Position >= clsGrib2Control.raf.Length))
					{
						// Pumps pending window messages on the calling thread between records.
						System.Windows.Forms.Application.DoEvents();

						// The per-record selection comes from SELECT_OUT, indexed by the number of
						// section 4 blocks read so far. It is read before the increment, so record
						// n uses entry n. When logging is on, wSelectOut stays 0 and nothing is
						// written.
						wSelectOut = 0;// 0, 9999 : All  1 : Value * %
						if (clsGrib2Control.GRIB2LOG_FLAG == false)
							wSelectOut = clsParameterCategorys.SELECT_OUT[clsGrib2Control.SECTION4_COUNTS];

						if (wNextSec0)
						{

							wGribExt = Grib2Section0.Read_Section0(clsGrib2Control.raf);
							if (wGribExt == false)
							{
								clsGrib2Control.GRIB2_CloseFile();
								throw new System.ApplicationException("Grib2 failed to find section 0 of record. error code : " + Grib2Section0.ERROR_CODE.ToString());
							}

							wGribExt = Grib2Section1.Read_Section1(clsGrib2Control.raf);
							if (wGribExt == false)
							{
								clsGrib2Control.GRIB2_CloseFile();
								throw new System.ApplicationException("Grib2 failed to find section 1 of record. error code : " + Grib2Section1.ERROR_CODE.ToString());
							}
						}
						// Cleared after each pass; only the peek below sets it again.
						wNextSec0 = false;

						if (wNextSec2)
						{
							wGribExt = Grib2Section2.Read_Section2(clsGrib2Control.raf);
							if (wGribExt == false)
							{
								clsGrib2Control.GRIB2_CloseFile();
								throw new System.ApplicationException("Grib2 failed to find section 2 of record. error code : " + Grib2Section2.ERROR_CODE.ToString());
							}

							wGribExt = Grib2Section3.Read_Section3(clsGrib2Control.raf);
							if (wGribExt == false)
							{
								clsGrib2Control.GRIB2_CloseFile();
								throw new System.ApplicationException("Grib2 failed to find section 3 of record. error code : " + Grib2Section3.ERROR_CODE.ToString());
							}
						}

						wGribExt = Grib2Section4.Read_Section4(clsGrib2Control.raf);
						if (wGribExt == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find section 4 of record. error code : " + Grib2Section4.ERROR_CODE.ToString());
						}
						// Incremented right after section 4, so the next pass's SELECT_OUT lookup
						// uses the next entry.
						clsGrib2Control.SECTION4_COUNTS += 1;

						wGribExt = Grib2Section5.Read_Section5(clsGrib2Control.raf);
						if (wGribExt == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find section 5 of record. error code : " + Grib2Section5.ERROR_CODE.ToString());
						}

						wGribExt = Grib2Section6.Read_Section6(clsGrib2Control.raf);
						if (wGribExt == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find section 6 of record. error code : " + Grib2Section6.ERROR_CODE.ToString());
						}

						// A skip count of 9999 passes false for every record. Otherwise true is
						// passed only for records whose selection is 1.
						if (aSkipCnt == 9999)
						{
							wGribExt = Grib2Section7.Read_Section7(clsGrib2Control.raf, false);
						}
						else
						{
							if (wSelectOut == 1)
							{
								wGribExt = Grib2Section7.Read_Section7(clsGrib2Control.raf, true);
							}
							else
							{
								wGribExt = Grib2Section7.Read_Section7(clsGrib2Control.raf, false);
							}
						}
						if (wGribExt == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find section 7 of record. error code : " + Grib2Section7.ERROR_CODE.ToString());
						}
						//---- Data Display ----

						clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ Record count: {0} ------------", wReadCnt + 1);
						clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

						// If the section reads ran past the stream end, it logs the missing end
						// marker, rewinds and leaves the loop. The break also skips writing this
						// record.
						if (clsGrib2Control.raf.Position > clsGrib2Control.raf.Length)
						{
							clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ ending 7777 missing ----------");
							clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
							clsGrib2Control.raf.Seek(0L, System.IO.SeekOrigin.Begin);
							break;
						}

						// Peeks four bytes. When they equal the value the code logs as the section
						// 8 marker, the message is over and the next pass starts again at section
						// 0.
						int wCheck_Num1 = GribNumbers.int4(clsGrib2Control.raf);
						if (wCheck_Num1 == 926365495)
						{
							clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 8 ]");
							clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
							clsGrib2Control.GRIB2LOG_DATA.AppendFormat("   1 --   4: {0}", 7777);
							clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
							wNextSec0 = true;
							wNextSec2 = true;
						}
						else
						{
							// Otherwise it reads the byte after the 4-byte section length, which
							// holds the section number in GRIB2. It then seeks back 5 so the next
							// reader starts at that section's first byte.
							int wCheckNumber_Section = GribNumbers.int1(clsGrib2Control.raf);
							clsGrib2Control.raf.Seek(clsGrib2Control.raf.Position - 5L, System.IO.SeekOrigin.Begin);
							//End Of File Check
							if (wCheckNumber_Section == 3)
							{
								// Section 3 comes next, meaning a new grid within the same
								// message. Sections 0-2 are skipped, but 2 is read again because
								// wNextSec2 is set.
								wNextSec0 = false;
								wNextSec2 = true;
							}
							else if (wCheckNumber_Section == 4)
							{
								// Another section 4 means another field on the same grid, so only
								// sections 4–7 are read next.
								wNextSec0 = false;
								wNextSec2 = false;
							}
							else
							{
								//-------- Except Section 3 and Section 4 -------
								wGribExt = Grib2Section8.Read_Section8(clsGrib2Control.raf);
								// Any other section number is handed to the section 8 reader from
								// the rewound position. Success starts a new message; failure
								// aborts the whole file.
								if (wGribExt == true)
								{
									wNextSec0 = true;
									wNextSec2 = true;
								}
								else
								{
									clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ Read_Section8 error ----------");
									clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
									clsGrib2Control.GRIB2_CloseFile();
									throw new System.ApplicationException("Grib2 failed to find end of record");
								}
							}
						}

						// A selected record builds the time table, reads header data, converts,
						// then writes the area. Time and header failures close the file and return
						// -1 and -2; a writer failure throws and ends as 9050.
						if (wSelectOut == 1)
						{
							if (Make_Time_Data(ref gGRIB_TimeTable) != 0)
							{
								clsGrib2Control.GRIB2_CloseFile();
								return -1;
							}
							// The header reader gets one less than the record index, so the first
							// record passes -1.
							Core_FileRead_GRIB2_HeaderData_SkipCnt = wReadCnt - 1;
							if (FileRead_GRIB2_HeaderDataCore() != 0)
							{
								clsGrib2Control.GRIB2_CloseFile();
								return -2;
							}
							Write_GRIB2_Convert_DataCore2();

							// These defaults are filled only while both bounds are zero. Once set
							// from the first selected record's grid extent, later records keep
							// that extent.
							if (aIdo_Start == 0 & aIdo_End == 0)
							{
								aIdo_Start = gIdo_Start;
								aIdo_End = gIdo_End;
							}
							if (aKeido_Start == 0 & aKeido_End == 0)
							{
								aKeido_Start = gKeido_Start;
								aKeido_End = gKeido_End;
							}

							int wResult = Write_GRIB2_DataTMKEIDO(aOutFile, aIdo_Start, aKeido_Start, aIdo_End, aKeido_End, wReadCnt, wSelectOut);

							if (wResult != 0)
							{
								// The writer's own ERROR_CODE is replaced with 9050 by the catch
								// below.
								throw new System.NotSupportedException("Grib2 failed to find data of record");
							}
							System.GC.Collect();
						}

						// Stops after the record whose index equals aSkipCnt. Example: 2 processes
						// records 0, 1 and 2. A value above the record count lets the loop run
						// until the stream ends.
						if (wReadCnt == aSkipCnt)
						{
							break;
						}
						wReadCnt += 1;
					}
					// Closing on the normal path, after the loop ends or breaks.
					clsGrib2Control.GRIB2_CloseFile();
				}
				catch (Exception)
				{
					// Catches every throw above, including those that already closed the file, so
					// GRIB2_CloseFile can run twice on a failure.
					ERROR_CODE = 9050;
					clsGrib2Control.GRIB2_CloseFile();
					return -9999;
				}
			}

			// Only the GRIB2 branch reaches here; the CSV branch returns earlier.
			return 0;
		}

		/// <summary>
		/// Follows the same record walk as the GRIB2 branch of Read_GRIB2_DataFileTMKEIDOCore, but
		/// has no CSV branch and writes through Write_GRIB2_DataMESH. It returns 0, -1 or -2 for
		/// time or header failures, or -9999 with ERROR_CODE 9040 on any exception.
		/// </summary>
		public static int Read_GRIB2_DataFileMESHCore()
		{
			string aInFile = Core_Read_GRIB2_DataFileMESH_InFileCore;
			string aOutFile = Core_Read_GRIB2_DataFileMESH_OutFileCore;
			int aSkipCnt = Core_Read_GRIB2_DataFileMESH_SkipCntCore;
			double aIdo_Start = Core_Read_GRIB2_DataFileMESH_Ido_Start;
			double aKeido_Start = Core_Read_GRIB2_DataFileMESH_Keido_Start;
			double aIdo_End = Core_Read_GRIB2_DataFileMESH_Ido_End;
			double aKeido_End = Core_Read_GRIB2_DataFileMESH_Keido_End;
			// Only passed through to the mesh writer.
			int aMeshType = Core_Read_GRIB2_DataFileMESH_MeshType;
			int wSelectOut = 1;

			try
			{
				clsGrib2Control.GRIB2LOG_DATA = new System.Text.StringBuilder();

				//------------- Initialize the GRIB2 Read Start -------------
				bool wGribExt = clsGrib2Control.GRIB2_Initialize(aInFile);
				if (wGribExt == false)
				{
					//-- File is not valid --
					clsGrib2Control.GRIB2_CloseFile();
					throw new System.ApplicationException("Grib2 data type to find end of types");
				}

				if (clsGrib2Control.raf == null)
				{
					clsGrib2Control.GRIB2_CloseFile();
					throw new System.ApplicationException("Grib2 called without file");
				}

				if (clsGrib2Control.raf.Position > 4L)
				{
					clsGrib2Control.raf.Seek(clsGrib2Control.raf.Position - 4L, System.IO.SeekOrigin.Begin);// End Of File Check
					bool wResult = Grib2Section8.Read_Section8(clsGrib2Control.raf);
					if (wResult == false)
					{
						clsGrib2Control.GRIB2_CloseFile();
						throw new System.ApplicationException("Grib2 failed to find end of record");
					}
				}

				int wReadCnt = 0;
				bool wNextSec0 = true;
				bool wNextSec2 = true;

				clsGrib2Control.SECTION4_COUNTS = 0;

				//---- Read Buffer ----

				while (!(clsGrib2Control.raf.Position >= clsGrib2Control.raf.Length))
				{
					System.Windows.Forms.Application.DoEvents();

					wSelectOut = 0;// 0, 9999 : All  1 : Value * %
					if (clsGrib2Control.GRIB2LOG_FLAG == false)
						wSelectOut = clsParameterCategorys.SELECT_OUT[clsGrib2Control.SECTION4_COUNTS];

					if (wNextSec0)
					{

						wGribExt = Grib2Section0.Read_Section0(clsGrib2Control.raf);
						if (wGribExt == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find section 0 of record. error code : " + Grib2Section0.ERROR_CODE.ToString());
						}

						wGribExt = Grib2Section1.Read_Section1(clsGrib2Control.raf);
						if (wGribExt == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find section 1 of record. error code : " + Grib2Section1.ERROR_CODE.ToString());
						}
					}
					wNextSec0 = false;

					if (wNextSec2)
					{
						wGribExt = Grib2Section2.Read_Section2(clsGrib2Control.raf);
						if (wGribExt == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find section 2 of record. error code : " + Grib2Section2.ERROR_CODE.ToString());
						}

						wGribExt = Grib2Section3.Read_Section3(clsGrib2Control.raf);
						if (wGribExt == false)
						{
							clsGrib2Control.GRIB2_CloseFile();
							throw new System.ApplicationException("Grib2 failed to find section 3 of record. error code : " + Grib2Section3.ERROR_CODE.ToString());
						}
					}

					wGribExt = Grib2Section4.Read_Section4(clsGrib2Control.raf);
					if (wGribExt == false)
					{
						clsGrib2Control.GRIB2_CloseFile();
						throw new System.ApplicationException("Grib2 failed to find section 4 of record. error code : " + Grib2Section4.ERROR_CODE.ToString());
					}
					clsGrib2Control.SECTION4_COUNTS += 1;

					wGribExt = Grib2Section5.Read_Section5(clsGrib2Control.raf);
					if (wGribExt == false)
					{
						clsGrib2Control.GRIB2_CloseFile();
						throw new System.ApplicationException("Grib2 failed to find section 5 of record. error code : " + Grib2Section5.ERROR_CODE.ToString());
					}

					wGribExt = Grib2Section6.Read_Section6(clsGrib2Control.raf);
					if (wGribExt == false)
					{
						clsGrib2Control.GRIB2_CloseFile();
						throw new System.ApplicationException("Grib2 failed to find section 6 of record. error code : " + Grib2Section6.ERROR_CODE.ToString());
					}

					if (aSkipCnt == 9999)
					{
						wGribExt = Grib2Section7.Read_Section7(clsGrib2Control.raf, false);
					}
					else
					{
						if (wSelectOut == 1)
						{
							wGribExt = Grib2Section7.Read_Section7(clsGrib2Control.raf, true);
						}
						else
						{
							wGribExt = Grib2Section7.Read_Section7(clsGrib2Control.raf, false);
						}
					}
					if (wGribExt == false)
					{
						clsGrib2Control.GRIB2_CloseFile();
						throw new System.ApplicationException("Grib2 failed to find section 7 of record. error code : " + Grib2Section7.ERROR_CODE.ToString());
					}
					//---- Data Display ----

					clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ Record count: {0} ------------", wReadCnt + 1);
					clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);

					if (clsGrib2Control.raf.Position > clsGrib2Control.raf.Length)
					{
						clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ ending 7777 missing ----------");
						clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
						clsGrib2Control.raf.Seek(0L, System.IO.SeekOrigin.Begin);
						break;
					}

					int wCheck_Num1 = GribNumbers.int4(clsGrib2Control.raf);
					if (wCheck_Num1 == 926365495)
					{
						clsGrib2Control.GRIB2LOG_DATA.Append("[ SECTION 8 ]");
						clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
						clsGrib2Control.GRIB2LOG_DATA.AppendFormat("   1 --   4: {0}", 7777);
						clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
						wNextSec0 = true;
						wNextSec2 = true;
					}
					else
					{
						int wCheckNumber_Section = GribNumbers.int1(clsGrib2Control.raf);
						clsGrib2Control.raf.Seek(clsGrib2Control.raf.Position - 5L, System.IO.SeekOrigin.Begin);
						//End Of File Check
						if (wCheckNumber_Section == 3)
						{
							wNextSec0 = false;
							wNextSec2 = true;
						}
						else if (wCheckNumber_Section == 4)
						{
							wNextSec0 = false;
							wNextSec2 = false;
						}
						else
						{
							//-------- Except Section 3 and Section 4 -------
							wGribExt = Grib2Section8.Read_Section8(clsGrib2Control.raf);
							if (wGribExt == true)
							{
								wNextSec0 = true;
								wNextSec2 = true;
							}
							else
							{
								clsGrib2Control.GRIB2LOG_DATA.AppendFormat("------------ Read_Section8 error ----------");
								clsGrib2Control.GRIB2LOG_DATA.Append(Environment.NewLine);
								clsGrib2Control.GRIB2_CloseFile();
								throw new System.ApplicationException("Grib2 failed to find end of record");
							}
						}
					}

					if (wSelectOut == 1)
					{
						if (Make_Time_Data(ref gGRIB_TimeTable) != 0)
						{
							clsGrib2Control.GRIB2_CloseFile();
							return -1;
						}
						Core_FileRead_GRIB2_HeaderData_SkipCnt = wReadCnt - 1;
						if (FileRead_GRIB2_HeaderDataCore() != 0)
						{
							clsGrib2Control.GRIB2_CloseFile();
							return -2;
						}
						Write_GRIB2_Convert_DataCore2();

						if (aIdo_Start == 0 & aIdo_End == 0)
						{
							aIdo_Start = gIdo_Start;
							aIdo_End = gIdo_End;
						}
						if (aKeido_Start == 0 & aKeido_End == 0)
						{
							aKeido_Start = gKeido_Start;
							aKeido_End = gKeido_End;
						}

						// The mesh type is the one extra argument compared with the TMKEIDO write.
						// A nonzero result becomes an exception and ends as error 9040.
						int wResult = Write_GRIB2_DataMESH(aOutFile, aIdo_Start, aKeido_Start, aIdo_End, aKeido_End, wReadCnt, wSelectOut, aMeshType);

						if (wResult != 0)
						{
							throw new System.NotSupportedException("Grib2 failed to find data of record");
						}
						System.GC.Collect();
					}

					if (wReadCnt == aSkipCnt)
					{
						break;
					}
					wReadCnt += 1;
				}
				clsGrib2Control.GRIB2_CloseFile();
			}
			catch (Exception)
			{
				// 9040 separates mesh failures from the 9050 set by the TMKEIDO reader.
				ERROR_CODE = 9040;
				clsGrib2Control.GRIB2_CloseFile();
				return -9999;
			}

			return 0;
		}
		#endregion

		/// <summary>
		/// The converter's int result is discarded, and its exceptions are reported to the console
		/// by the wrapper.
		/// </summary>
		public static void Core_Write_GPV_Data2()
		{
			RunParallelGRIBCore(Write_GRIB2_Convert_DataCore2, "Write_GRIB2_Convert_DataCore2");
		}

		/// <summary>
		/// Returns the static count left by the worker. If the worker throws, the wrapper swallows
		/// the exception and whatever value the field already held is returned.
		/// </summary>
		public static int Core_Count_GRIB_HeaderData()
		{
			RunParallelGRIBCore(Count_GRIB_HeaderDataCore, "Core_Count_GRIB_HeaderData");

			return Core_Count_GRIB_HeaderData_GribSectionCnt;
		}

		/// <summary>
		/// The worker has no parameters, so the skip count reaches it through this static field.
		/// </summary>
		public static void Core_FileRead_GRIB2_HeaderData(int aSkipCnt)
		{
			Core_FileRead_GRIB2_HeaderData_SkipCnt = aSkipCnt;

			RunParallelGRIBCore(FileRead_GRIB2_HeaderDataCore, "Core_FileRead_GRIB2_HeaderData");
		}

		/// <summary>
		/// All six arguments go into shared static fields the worker reads, so these assignments
		/// must come before the run.
		/// </summary>
		public static void Core_FileWrite_GRIB_Data(string aOutFileName, double aIdo_Start, double aKeido_Start, double aIdo_End, double aKeido_End, int aSkipCnt)
		{
			FileWrite_GRIB_Data_OutFileName = aOutFileName;
			FileWrite_GRIB_Data_Ido_Start = aIdo_Start;
			FileWrite_GRIB_Data_Keido_Start = aKeido_Start;
			FileWrite_GRIB_Data_Ido_End = aIdo_End;
			FileWrite_GRIB_Data_Keido_End = aKeido_End;
			FileWrite_GRIB_Data_SkipCnt = aSkipCnt;

			RunParallelGRIBCore(FileWrite_GRIB_DataCore, "Core_FileWrite_GRIB_Data");
		}

		#endregion

		#region "Parallel Process"

		/// <summary>
		/// Runs action once, synchronously on the calling thread, and ignores its result. The
		/// working directory is switched to Get_AppPath_Master so relative paths inside the worker
		/// resolve there, and is then restored.
		/// </summary>
		public static void RunParallelGRIBCore(Func<int> action, string label)
		{
			System.GC.Collect();

			// Both getters read the same process-wide working directory; each value is saved and
			// restored.
			var CurrentDirectoryStr = Environment.CurrentDirectory;
			var GetCurrentDirectoryStr = Directory.GetCurrentDirectory();
			Environment.CurrentDirectory = Get_AppPath_Master();
			Directory.SetCurrentDirectory(Get_AppPath_Master());

			try
			{
				action();
			}
			catch (AggregateException ex)
			{
				// Inner exceptions of type ParallelForExampleException count as handled. If any
				// other remains, Handle rethrows those in a new AggregateException out of this
				// method.
				ex.Handle((e) => 
				{
					if(e is ParallelForExampleException)
					{
						Console.WriteLine("  {0}: Failed with {1}  ", label, e.GetType().ToString());
						return true;
					}
					Console.WriteLine("  {0}: Failed with unaggregated {1}  ", label, e.GetType().ToString());
					return false;
				});
			}
			catch (ParallelForExampleException ex)
			{
				Console.WriteLine("  {0}: Failed with unaggregated {1}  ", label, ex.GetType().ToString());
			}
			catch (Exception ex)
			{
				Console.WriteLine("  {0}: Failed with unaggregated {1}  ", label, ex.GetType().ToString());
			}

			// Runs after the directly caught exceptions as well as after normal completion.
			Environment.CurrentDirectory = CurrentDirectoryStr;
			Directory.SetCurrentDirectory(GetCurrentDirectoryStr);
		}

		#endregion

		#region "Write"
		/// <summary>
		/// An aOutFlag of 0 returns 0 without writing. Otherwise it may add a line to a list file,
		/// then runs Write_GRIB2_Data. The results are 0, -1 with 9060 when the list write fails,
		/// and -4 with 9070 when starting the thread fails.
		/// </summary>
		public static int Write_GRIB2_DataA(string aOutFile, int aOutFlag, int aSkipCnt)
		{
			//****** GRIB2 Data Write ******
			if (aOutFlag == 0)
				return 0;

			// Stored in a shared field and appended to the list line below.
			gWRITE_DATETIME_A = GET_Headers_StringData(clsGribDataType.GRIB_DATATYPE_NUMBER, false);

			// START_GRIB_FLAG is cleared on first use, so only the first call after it is set
			// truncates the list file; later calls append.
			bool wAppend = true;
			if (START_GRIB_FLAG)
			{
				wAppend = false;
				START_GRIB_FLAG = false;
			}

			// --- Flag Check And Write ---
			try
			{
				// The list file is kept only when more than one section 4 block is recorded.
				if (gSECTION4_MAXCnt > 1)
				{
					string wOut_DirName = Get_Directory_Name(aOutFile);
					string wOut_FileNameWithout2 = Get_File_Name_Without(gGrib_JAPAN_FILE_DATETIME_STR.Trim());
					string wOutFile;

					wOutFile = "";

					//---- Get Time String ----
					gGrib_DateTimeJT = Grib2Section1.DATA_JAPAN_TIMESTR.Trim();
					gGrib_DateYYYYJT = Grib2Section1.DATA_JAPAN_YYYYSTR.Trim();
					gGrib_DateMMMMJT = Grib2Section1.DATA_JAPAN_MMMMSTR.Trim();
					gGrib_DateDDDDJT = Grib2Section1.DATA_JAPAN_DDDDSTR.Trim();
					gGrib_DateHHHHJT = Grib2Section1.DATA_JAPAN_HHHHSTR.Trim();
					gGrib_DatemmmmJT = Grib2Section1.DATA_JAPAN_mmmmSTR.Trim();
					gGrib_DateSSSSJT = Grib2Section1.DATA_JAPAN_SSSSSTR.Trim();

					// With year, month and day strings Y, M and D, the path becomes <output
					// dir>\Y_LIST\M\D.
					wOut_DirName = wOut_DirName.Trim() + @"\" + gGrib_DateYYYYJT.Trim() + "_LIST" + @"\" + gGrib_DateMMMMJT.Trim() + @"\" + gGrib_DateDDDDJT.Trim();

					// CreateDirectory also creates any missing parent folders of the path.
					if (System.IO.Directory.Exists(wOut_DirName) == false)
					{
						System.IO.Directory.CreateDirectory(wOut_DirName);
					}

					// The name comes from Get_File_Name_Without applied to the trimmed file
					// date-time string, plus "_Lists.txt".
					wOutFile = wOut_DirName.Trim() + @"\" + wOut_FileNameWithout2.Trim() + "_Lists.txt";

					// Encoding.Default uses the system's default encoding. The using block closes
					// the file after one line.
					using (var wLogFile = new System.IO.StreamWriter(wOutFile, wAppend, System.Text.Encoding.Default))
					{
						// Each line is the output file name, a comma, then the date-time string
						// and the header string joined with no separator.
						wLogFile.WriteLine(Get_File_Name(aOutFile) + "," + gGrib_DateTime.Trim() + gWRITE_DATETIME_A.Trim());
					}

				}
			}
			catch (Exception)
			{
				ERROR_CODE = 9060;
				return -1;
			}

			try
			{
				// The thread is joined at once, so the caller waits as if the call were direct.
				// Write_GRIB2_Data's result is not checked. This catch covers creating, starting
				// and joining the thread.
				var wThread = new System.Threading.Thread(() => Write_GRIB2_Data(aOutFile));
				wThread.Start();
				wThread.Join();
			}
			catch (Exception)
			{
				ERROR_CODE = 9070;
				return -4;
			}

			return 0;
		} //Write_GRIB2_DataA 
		#endregion
	}
}
