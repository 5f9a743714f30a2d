/*
 * Builds outgoing stream 12 wafer-map messages (functions 1, 3, 5, 9 and 15) from an S12WaferMap.
 * Each message holds one top-level list at DataItem[0], filled in a fixed item order. Many item
 * formats are read from the equipment model's SecsItemFormats, so the same map can be encoded
 * differently on different equipment. One shared format, nulbc_binlt_bcequ, governs BCEQU, NULBC
 * and BINLT, and conversion failures in the checked paths are rethrown as WaferMappingException.
 * Maps built through CreateS12WaferMap take their defaults from the equipment model's WaferMapping
 * settings. Callers fill their cells through WriteMap before sending map data.
 */
using System;
using System.Text;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;
using Torrozo.Semi.Application.Exceptions;
using System.Runtime.InteropServices;


namespace Torrozo.Semi.Application.MessageServices
{
	/// <summary>
	/// Holds no map state of its own; every builder reads the map passed in plus
	/// base.EquipmentModel, so a single service instance can serve many maps.
	/// </summary>
	[Serializable()]
    [Guid("FC178097-BBAB-4995-9C39-6DE5C5371448")]
    [ClassInterface(ClassInterfaceType.None)]
	public class WaferMappingService : MessageBase, ICOMWaferMappingService
	{
		public WaferMappingService(Equipment equipmentModel) : base(equipmentModel) {}

        /// <summary>
        /// Goes through the four-argument S12WaferMap constructor, so MapData is allocated as
        /// rowcount x colcount and the defaults are copied from the equipment model; the
        /// parameterless constructor does neither.
        /// </summary>
        public WaferMappingService.S12WaferMap CreateS12WaferMap(string mid, int rowcount, int colcount) 
        {
            return new WaferMappingService.S12WaferMap(mid, rowcount, colcount, base.EquipmentModel);
        }

        /// <summary>
        /// Builds S12F3 with items in the order MID, IDTYP, MAPFT, FNLOC, FFROT, ORLOC, PRAXI,
        /// BCEQU, NULBC. MAPFT comes from the equipment model rather than from the map's MapFT
        /// property.
        /// </summary>
        public SECsMessage MapSetupDataRequest(S12WaferMap wafermap)
        {
            SECsMessage sm = CreateMessage(true, 12, 3);
            sm.Name = "Map Setup Data request";
            sm.DataItem.AddList();
            sm.DataItem[0].Add("MID", wafermap.MID, (SECsFormat)base.EquipmentModel.SecsItemFormats.mid);
            sm.DataItem[0].Add("IDTYP", (byte)wafermap.IDTYP, SECsFormat.Binary);
            sm.DataItem[0].Add("MAPFT", (byte)EquipmentModel.WaferMapping.waferMAPFT, SECsFormat.Binary);
            // NotUsed is sent as a null U2 value instead of the enum's number, so the item still
            // holds its place in the list.
            if (wafermap.FNLOC == WaferMapFNLOC.NotUsed)
            {
                sm.DataItem[0].Add("FNLOC", null, SECsFormat.U2);
            }
            else
            {
                sm.DataItem[0].Add("FNLOC", (int)wafermap.FNLOC, SECsFormat.U2);
            }
            if (wafermap.FFROT == WaferMapFFROT.NotUsed)
            {
                sm.DataItem[0].Add("FFROT", null, SECsFormat.U2);
            }
            else
            {
                sm.DataItem[0].Add("FFROT", (int)wafermap.FFROT, SECsFormat.U2);
            }
            sm.DataItem[0].Add("ORLOC", (int)wafermap.ORLOC, SECsFormat.Binary);
            sm.DataItem[0].Add("PRAXI", (byte)wafermap.PRAXI, SECsFormat.Binary);

            // Whichever format is configured here is applied to both BCEQU and NULBC in this
            // message.
            SECsFormat format = (SECsFormat)base.EquipmentModel.SecsItemFormats.nulbc_binlt_bcequ;
            
            sm.DataItem[0].Add("BCEQU", null, format);
            
            // For non-Ascii formats NULBC is only checked, not converted: it must parse as an
            // integer, but the original string is what gets sent. "0" passes, while "X" raises a
            // FormatException that becomes a WaferMappingException. A null NULBC converts to 0 and
            // so also passes.
            if (format != SECsFormat.Ascii)
            {
                try
                {
                    System.Convert.ToInt32(wafermap.NULBC);
                }
                catch(Exception)
                {
                    throw new WaferMappingException("Invalid format for NULBC. Unable to convert: '" + wafermap.NULBC + "' to " + format.ToString());
                }
            }

            if (wafermap.NULBC != null)
            {
                sm.DataItem[0].Add("NULBC", wafermap.NULBC, format);
            }
            else
            {
                sm.DataItem[0].Add("NULBC", null, format);
            }

            return sm;
        }

        /// <summary>
        /// Lets a caller request Type II map data with just an identifier and type, without
        /// building an S12WaferMap first.
        /// </summary>
        public SECsMessage MapDataRequestType2(string mid, WaferMapIDTYP idtyp)
        {
            return this.CreateMapDataRequestType2(mid, idtyp);
        }

        public SECsMessage MapDataRequestType2(S12WaferMap wafermap)
        {
            return this.CreateMapDataRequestType2(wafermap.MID, wafermap.IDTYP);
        }

        /// <summary>
        /// Shared by both public overloads; S12F15 carries only MID and IDTYP.
        /// </summary>
        private SECsMessage CreateMapDataRequestType2(string mid, WaferMapIDTYP idtyp)
        {
            SECsMessage sm = CreateMessage(true, 12, 15);
            sm.Name = "Map Data request Type II";
            sm.DataItem.AddList();
            sm.DataItem[0].Add("MID", mid, (SECsFormat)base.EquipmentModel.SecsItemFormats.mid);
            sm.DataItem[0].Add("IDTYP", (byte)idtyp, SECsFormat.Binary);
            return sm;
        }

        /// <summary>
        /// Builds S12F1. The reference points go into a nested list after RPSEL, followed by the
        /// die-size, count, NULBC, PRDCT and PRAXI items.
        /// </summary>
        public SECsMessage MapSetupDataSend(S12WaferMap wafermap)
        {
            SECsMessage sm = CreateMessage(true, 12, 1);
            sm.Name = "Map Setup Data Send";
            sm.DataItem.AddList();
            sm.DataItem[0].Add("MID", wafermap.MID, (SECsFormat)base.EquipmentModel.SecsItemFormats.mid);
            sm.DataItem[0].Add("IDTYP", (byte)wafermap.IDTYP, SECsFormat.Binary);

            if (wafermap.FNLOC == WaferMapFNLOC.NotUsed)
            {
                sm.DataItem[0].Add("FNLOC", null, SECsFormat.U2);
            }
            else
            {
                sm.DataItem[0].Add("FNLOC", (int)wafermap.FNLOC, SECsFormat.U2);
            }

            if (wafermap.FFROT == WaferMapFFROT.NotUsed)
            {
                sm.DataItem[0].Add("FFROT", null, SECsFormat.U2);
            }
            else
            {
                sm.DataItem[0].Add("FFROT", (int)wafermap.FFROT, SECsFormat.U2);
            }

            sm.DataItem[0].Add("ORLOC", (int)wafermap.ORLOC, SECsFormat.Binary);
            sm.DataItem[0].Add("RPSEL", wafermap.RPSEL, SECsFormat.U1);

            // This nested list is reached below through the "Ln" key. Each point is added to it as
            // one two-value item, named by its index in the collection.
            sm.DataItem[0].AddList();
            int i;
            for (i = 0; i < wafermap.REFPCollection.Count; ++i)
            {
                REFP refp = wafermap.REFPCollection[i];
                // With I2 configured, each coordinate is narrowed by Convert.ToInt16, which throws
                // an OverflowException outside -32768..32767 (for example 40000); this is not
                // caught here. Every other configured format sends the point as I4.
                if (base.EquipmentModel.SecsItemFormats.refp == SECSFormats.I2)
                {
                    short[] shortPoint = new short[2] 
                    { 
                        System.Convert.ToInt16(refp.XPoint), 
                        System.Convert.ToInt16(refp.YPoint) 
                    };

                    sm.DataItem[0]["Ln"].Add(i.ToString(), shortPoint, (SECsFormat)base.EquipmentModel.SecsItemFormats.refp);
                }
                else
                {
                    int[] intPoint = new int[2] { refp.XPoint, refp.YPoint };
                    sm.DataItem[0]["Ln"].Add(i.ToString(), intPoint, SECsFormat.I4);
                }
                sm.DataItem[0]["Ln"][i].IsArray = true;
            }

            sm.DataItem[0].Add("DUTMS", wafermap.DUTMS, SECsFormat.Ascii);
            sm.DataItem[0].Add("XDIES", wafermap.XDIES, (SECsFormat)base.EquipmentModel.SecsItemFormats.xdies);
            sm.DataItem[0].Add("YDIES", wafermap.YDIES, (SECsFormat)base.EquipmentModel.SecsItemFormats.ydies);
            sm.DataItem[0].Add("ROWCT", wafermap.ROWCT, (SECsFormat)base.EquipmentModel.SecsItemFormats.rowct);
            sm.DataItem[0].Add("COLCT", wafermap.COLCT, (SECsFormat)base.EquipmentModel.SecsItemFormats.colct);

            // A null NULBC sends an empty item. Under U1, each character is parsed as its own
            // number, so "12" becomes [1, 2] rather than 12, and a non-digit character throws an
            // unwrapped FormatException. Every format other than U1 falls through to Ascii.
            SECsFormat format = (SECsFormat)base.EquipmentModel.SecsItemFormats.nulbc_binlt_bcequ;
            if (wafermap.NULBC == null)
            {
                sm.DataItem[0].Add("NULBC", null, format);
            }
            else if (format == SECsFormat.U1)
            {
                char[] nulbcChars = wafermap.NULBC.ToCharArray();
                uint[] nulbcValues = new uint[nulbcChars.Length];

                for (i = 0; i < nulbcChars.Length; ++i)
                {
                    nulbcValues[i] = System.Convert.ToUInt16(nulbcChars[i].ToString());
                }
                sm.DataItem[0].Add("NULBC", nulbcValues, SECsFormat.U1);
                sm.DataItem[0]["NULBC"].IsArray = true;
            }
            else
            {
                sm.DataItem[0].Add("NULBC", wafermap.NULBC, SECsFormat.Ascii);
            }

            sm.DataItem[0].Add("PRDCT", wafermap.PRDCT, (SECsFormat)base.EquipmentModel.SecsItemFormats.prdct);
            sm.DataItem[0].Add("PRAXI", (byte)wafermap.PRAXI, SECsFormat.Binary);

            return sm;
        }

        /// <summary>
        /// Builds S12F5. MLCL is computed as ROWCT * COLCT (10 rows x 20 columns gives 200) rather
        /// than read from the map's MLCL property.
        /// </summary>
        public SECsMessage MapTransmitInquire(S12WaferMap wafermap)
        {
            SECsMessage sm = CreateMessage(true, 12, 5);
            sm.Name = "Map Transmit Inquire";
            sm.DataItem.AddList();
            sm.DataItem[0].Add("MID", wafermap.MID, (SECsFormat)base.EquipmentModel.SecsItemFormats.mid);
            sm.DataItem[0].Add("IDTYP", (byte)wafermap.IDTYP, SECsFormat.Binary);
            sm.DataItem[0].Add("MAPFT", (byte)EquipmentModel.WaferMapping.waferMAPFT, SECsFormat.Binary);
            sm.DataItem[0].Add("MLCL", wafermap.ROWCT * wafermap.COLCT, (SECsFormat)base.EquipmentModel.SecsItemFormats.mlcl);
            return sm;
        }

        /// <summary>
        /// Builds S12F9. Cells are read row by row, so cell [i, j] lands at index i * COLCT + j; in
        /// a 2x3 map, cell [1, 2] becomes entry 5.
        /// </summary>
        public SECsMessage MapDataSendType2(S12WaferMap wafermap)
        {
            SECsMessage sm = CreateMessage(true, 12, 9);
            sm.Name = "Map Transmit Inquire";
            sm.DataItem.AddList();
            sm.DataItem[0].Add("MID", wafermap.MID, (SECsFormat)base.EquipmentModel.SecsItemFormats.mid);
            sm.DataItem[0].Add("IDTYP", (byte)wafermap.IDTYP, SECsFormat.Binary);
            // A new short[2] is zero-filled, so STRP is always sent as [0, 0].
            short[] strp = new short[2];

            sm.DataItem[0].Add("STRP", strp, SECsFormat.I2);
            sm.DataItem[0]["STRP"].IsArray = true;

            SECsFormat format = (SECsFormat)base.EquipmentModel.SecsItemFormats.nulbc_binlt_bcequ;
            // Sized from ROWCT and COLCT rather than from MapData's bounds, so MapData must cover
            // at least that many rows and columns.
            uint[] binValues = new uint[wafermap.ROWCT * wafermap.COLCT];
            StringBuilder binText = new StringBuilder();
            int count = 0;
            for (int i = 0; i < wafermap.ROWCT; i++)
            {
                for (int j = 0; j < wafermap.COLCT; j++)
                {
                    try
                    {
                        if (format == SECsFormat.U1)
                        {
                            // Convert.ToUInt32 turns a null (never written) cell into 0, while
                            // text such as "A" throws and is rethrown as a WaferMappingException.
                            uint binValue = System.Convert.ToUInt32(wafermap.MapData[i, j]);
                            binValues[count] = binValue;
                        }
                        else if (format == SECsFormat.Ascii)
                        {
                            // Ascii cells are joined with no separator, so "1", "2" and "10"
                            // become "1210". A null cell fails on ToString and is reported as a
                            // WaferMappingException.
                            binText.Append(wafermap.MapData[i, j].ToString());
                        }
                        count++;
                    }
                    catch(Exception)
                    {
                        throw new WaferMappingException("Illegal map format. Unable to convert: '" + wafermap.MapData[i, j] + "' to " + format.ToString());
                    }
                }
            }

            // Only U1 and Ascii bin lists are built; any other format is refused rather than
            // sent as an empty list.
            if (format == SECsFormat.U1)
            {
                sm.DataItem[0].Add("BINLT", binValues, SECsFormat.U1);
                sm.DataItem[0]["BINLT"].IsArray = true;
            }
            else if (format == SECsFormat.Ascii)
            {
                sm.DataItem[0].Add("BINLT", binText.ToString(), SECsFormat.Ascii);
            }
            else
            {
                throw new WaferMappingException("Only U1 or Ascii format is supported for BCEQU, NULBC and BINLT");
            }
            return sm;
        }

        /// <summary>
        /// One reference point for MapSetupDataSend; both coordinates start at 0.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        [Guid("7D9CA46B-C430-478c-9000-838FF426F579")]
        public class REFP : IREFP
		{
			private int mXPoint;
			private int mYPoint;
			
			public REFP()
			{
				this.mXPoint = 0;
				this.mYPoint = 0;
			}


			public int XPoint
			{
				get
				{
					return this.mXPoint;
				}
				set
				{
					this.mXPoint = value;
				}
			}
			public int YPoint
			{
				get
				{
					return this.mYPoint;
				}
				set
				{
					this.mYPoint = value;
				}
			}
		}

        /// <summary>
        /// The typed Add(x, y) and the indexer give REFP access on top of an ArrayList. Because the
        /// inherited Add accepts any object, reading back a non-REFP entry through the indexer
        /// throws InvalidCastException.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        [Guid("66CCF5A2-7EE1-4795-A397-782BBE5587EC")]
        public class REFPCollection : System.Collections.ArrayList, IREFPCollection
		{
			public WaferMappingService.REFP Add(int x, int y)
			{
				WaferMappingService.REFP refp = new WaferMappingService.REFP();
				refp.XPoint = x;
				refp.YPoint = y;
				base.Add(refp);
				return refp;
			}
			new public WaferMappingService.REFP this[int index]
			{
				get
				{
					return (WaferMappingService.REFP)base[index];
				}
				set
				{
					base[index] = value;
				}
			}
		}

        /// <summary>
        /// Carries every field the builders read. Only the setter-less REFPCollection cannot be
        /// replaced after construction.
        /// </summary>
        [ClassInterface(ClassInterfaceType.None)]
        [Guid("55401EED-93AA-402b-BA6A-7B12D784BF04")]
        public class S12WaferMap : ICOMS12WaferMap
        {
			private string mMid;
			private WaferMapIDTYP mIdtyp;
			private WaferMapFNLOC mFnloc;
			private WaferMapFFROT mFfrot;
			private WaferMapORLOC mOrloc;
			private WaferMapFT mMapFT;
			private int mRowCount;
			private int mColCount;
			private string mNulbc;
			private string mBcequ;
			private WaferMapPRAXI mPraxi;
			private WaferMappingService.REFPCollection mRefpCollection;
			private string[,] mMapData;
			private int mRpsel;
			private string mDutms;
			private int mXDies;
			private int mYDies;
			private int mPrdct;
			private byte mMlcl;

            /// <summary>
            /// Creates only the point collection. MapData stays null, the counts stay 0 and the
            /// strings stay null until they are set.
            /// </summary>
            public S12WaferMap()
            {
                this.mRefpCollection = new WaferMappingService.REFPCollection();
            }


			/// <summary>
			/// Defaults FFROT, FNLOC, ORLOC, IDTYP and NULBC from the equipment model, and fixes
			/// MapFT to Array and PRAXI to RowTopIncreasing. A negative rowct or colct makes the
			/// array allocation throw OverflowException.
			/// </summary>
			public S12WaferMap(string mid, int rowct, int colct, Equipment equipmentModel)
			{
				this.mColCount = colct;
				this.mRowCount = rowct;
				this.mFfrot = equipmentModel.WaferMapping.waferFFROT;
				this.mFnloc = equipmentModel.WaferMapping.waferFNLOC;
				this.mOrloc = equipmentModel.WaferMapping.waferORLOC;
				this.mIdtyp = equipmentModel.WaferMapping.waferIDTYP;
				this.mMapFT = WaferMapFT.Array;
				this.mMid = mid;
				this.mNulbc = equipmentModel.WaferMapping.waferNULBC;
				this.mPraxi = WaferMapPRAXI.RowTopIncreasing;
				this.mBcequ = null;
				this.mMapData = new string[rowct, colct];
				this.mRpsel = 0;
				this.mDutms = "";
				this.mXDies = 0;
				this.mYDies = 0;
				this.mPrdct = 0;
				this.mMlcl = 0;
				this.mRefpCollection = new WaferMappingService.REFPCollection();
			}

			public string MID
			{
				get
				{
					return this.mMid;
				}
				set
				{
					this.mMid = value;
				}
			}
			public string BCEQU
			{
				get
				{
					return this.mBcequ;
				}
				set
				{
					this.mBcequ = value;
				}
			}
			public string NULBC
			{
				get
				{
					return this.mNulbc;
				}
				set
				{
					this.mNulbc = value;
				}
			}
			/// <summary>
			/// Changing COLCT does not resize MapData, but the senders loop over the new count.
			/// </summary>
			public int COLCT
			{
				get
				{
					return this.mColCount;
				}
				set
				{
					this.mColCount = value;
				}
			}
			/// <summary>
			/// Changing ROWCT does not resize MapData either, so a larger value makes
			/// MapDataSendType2 index past the array.
			/// </summary>
			public int ROWCT
			{
				get
				{
					return this.mRowCount;
				}
				set
				{
					this.mRowCount = value;
				}
			}
			public WaferMapFT MapFT
			{
				get
				{
					return this.mMapFT;
				}
				set
				{
					this.mMapFT = value;
				}
			}
			public WaferMapFFROT FFROT
			{
				get
				{
					return this.mFfrot;
				}
				set
				{
					this.mFfrot = value;
				}
			}
			public WaferMapORLOC ORLOC
			{
				get
				{
					return this.mOrloc;
				}
				set
				{
					this.mOrloc = value;
				}
			}
			public WaferMapFNLOC FNLOC
			{
				get
				{
					return this.mFnloc;
				}
				set
				{
					this.mFnloc = value;
				}
			}
			public WaferMapIDTYP IDTYP
			{
				get
				{
					return this.mIdtyp;
				}
				set
				{
					this.mIdtyp = value;
				}
			}
			public WaferMapPRAXI PRAXI
			{
				get
				{
					return this.mPraxi;
				}
				set
				{
					this.mPraxi = value;
				}
			}
			/// <summary>
			/// The assigned array's dimensions are not checked against ROWCT and COLCT.
			/// </summary>
			public string[,] MapData
			{
				get
				{
					return this.mMapData;
				}
				set
				{
					this.mMapData = value;
				}
			}
			public int RPSEL
			{
				get
				{
					return this.mRpsel;
				}
				set
				{
					this.mRpsel = value;
				}
			}
			public string DUTMS
			{
				get
				{
					return this.mDutms;
				}
				set
				{
					this.mDutms = value;
				}
			}
			public int XDIES
			{
				get
				{
					return this.mXDies;
				}
				set
				{
					this.mXDies = value;
				}
			}
			public int YDIES
			{
				get
				{
					return this.mYDies;
				}
				set
				{
					this.mYDies = value;
				}
			}
			public int PRDCT
			{
				get
				{
					return this.mPrdct;
				}
				set
				{
					this.mPrdct = value;
				}
			}
			public byte MLCL
			{
				get
				{
					return this.mMlcl;
				}
				set
				{
					this.mMlcl = value;
				}
			}

            /// <summary>
            /// Returns the live collection, so points are added through this reference.
            /// </summary>
            public WaferMappingService.REFPCollection REFPCollection
            {
                get
                {
                    return this.mRefpCollection;
                }
            }

			/// <summary>
			/// If MapData is null, it is allocated at first write from the current ROWCT and COLCT.
			/// A map built with the parameterless constructor therefore needs its counts set
			/// beforehand; with both still 0, the array is 0x0 and every write throws
			/// IndexOutOfRangeException.
			/// </summary>
			public void WriteMap(int row, int col, string value)
			{
				if (this.mMapData == null)
				{
					this.mMapData = new string[this.mRowCount, this.mColCount];
				}
				this.mMapData[row, col] = value;
			}

			/// <summary>
			/// Unlike WriteMap, this does not allocate: it throws NullReferenceException while
			/// MapData is null, and it returns null for cells never written.
			/// </summary>
			public string ReadMap(int row, int col)
			{
				return this.mMapData[row, col];
			}
		}
	}
}
