/*
 * Runs a uniformity measurement on a goniometer laboratory. It first measures one point at H and
 * V, then opens an external device and sends it a setup frame carrying a brightness byte. For
 * NoElements steps it sends a frame holding a four-digit image number, waits, and measures until a
 * value E above 0.00001 arrives. With MoveTable set, each step first moves the table through a
 * centred grid, walking the rows back and forth. It stores the element values, their sum and a
 * final measurement for image number 0 as properties, and ExportExcelData writes them to a
 * worksheet.
 */
namespace TORDAVAN.UserClient.Commands
{
    using System;

    using VELNENEX.Core;
    using static VELNENEX.Core.Types.Blob;

    using VELNENEX.Reports;
    using ClosedXML.Excel;
    using TORDAVAN.UserClient.Devices;

    /// <summary>
    /// Deriving from Point supplies H, V, maxValue and the position fields that the initial point
    /// measurement fills. IExcelDataSheet lets the report export ask this command for its own
    /// worksheet.
    /// </summary>
    public class VMSuniformity : Point
        , IExcelDataSheet
    {
        public const string _ClassIDString = "956ea756-ca62-4f5e-a6a9-6fdc7f1082ef";
        /// <summary>
        /// ObjectID form of _ClassIDString, built once from that same string so the two cannot
        /// differ.
        /// </summary>
        public static readonly ObjectID _ClassID = new ObjectID(_ClassIDString);

        /// <summary>
        /// Each field GUID is the key _CreateProperty receives for the matching property below, so
        /// each must stay unique within this class.
        /// </summary>
        public static readonly Guid _fieldID_VMSdevice = new Guid("8df67fab-c0ac-4730-bec9-91757ef55cbe");
        public static readonly Guid _fieldID_NoElements = new Guid("b55c3d6f-e67b-42fb-ac83-b7f4882f152d");
        public static readonly Guid _fieldID_Brightness = new Guid("c288121f-39ad-4411-808f-e0bf8003352b");
        public static readonly Guid _fieldID_WaitMsec = new Guid("30ba04c4-6130-416b-9799-7c22871c5ef3");
        public static readonly Guid _fieldID_TotalResult = new Guid("df89a8c5-142f-4f66-80c5-6089e77cd69a");
        public static readonly Guid _fieldID_SumResult = new Guid("a1c8209d-cb82-4767-b5e5-df68311a37f4");
        public static readonly Guid _fieldID_Data = new Guid("d094892e-d99f-4300-a82d-a1887bd09a02");
        public static readonly Guid _fieldID_HorElementStep = new Guid("1166db62-a4f6-4397-bee7-8b1beb896e52");
        public static readonly Guid _fieldID_HorElementCount = new Guid("c38524f4-9a8c-4352-aba4-499e38c959be");
        public static readonly Guid _fieldID_VerElementStep = new Guid("aea78c22-1433-4c2f-97b8-38c31ee16b23");
        public static readonly Guid _fieldID_VerElementCount = new Guid("c48eaaac-343d-4ece-8c20-55a017f0a6f0");
        public static readonly Guid _fieldID_MoveTable = new Guid("42346b2a-bf94-407e-946f-0dc49cd12ec1");

        /// <summary>
        /// Every backing field stays null until its _prop_ getter first creates the property.
        /// </summary>
        private IValueProperty<ObjectID> _m_prop_VMSdevice;
        private IValueProperty<int> _m_prop_NoElements;
        private IValueProperty<int> _m_prop_Brightness;
        private IValueProperty<int> _m_prop_WaitMsec;
        private IValueProperty<float> _m_prop_TotalResult;
        private IValueProperty<float> _m_prop_SumResult;
        private IValueProperty<BlobData> _m_prop_Data;
        private IValueProperty<float> _m_prop_HorElementStep;
        private IValueProperty<int> _m_prop_HorElementCount;
        private IValueProperty<float> _m_prop_VerElementStep;
        private IValueProperty<int> _m_prop_VerElementCount;
        private IValueProperty<bool> _m_prop_MoveTable;

        public VMSuniformity(IComplexProperty parent)
            : base(parent)
        {
        }
        /// <summary>
        /// After the base reset, the stored measurement blob is emptied, so no element data remain
        /// until Execute packs new data.
        /// </summary>
        public override void Reset(System.Collections.Generic.HashSet<VELNENEX.Core.ObjectID> visited = null)
        {
            base.Reset(visited);
            this.Data = VELNENEX.Core.Types.Blob.BlobData.Empty;
        }
        /// <summary>
        /// The device work runs only when StartExecuting accepts the goniometer cast of labor. The
        /// state becomes done only when the external device opened with a positive handle.
        /// StopExecuting supplies the returned id on every path that returns.
        /// </summary>
        public override ObjectID Execute(Devices.ILaboratory labor)
        {
            ILaborGoniometer gonio = labor as ILaborGoniometer;

            if (this.StartExecuting(gonio) == true)
            {
                // Its intensity, position and distance seed the Point fields; maxValue is later
                // overwritten with TotalResult.
                General.ResultPoint res = gonio._MeasurePoint(this.H, this.V) as General.ResultPoint;

                if(res!=null)
                {
                    this.maxValue = res.E;
                    this.maxHPosition = res.X;
                    this.maxVPosition = res.Y;
                    this.Distance = res.Distance;
                }

                this.ResultUnit = TORDAVAN.UserClient.Datatypes.UnitType.Cd;

                // A null VMSdevice falls back to the default device id.
                ObjectID vmsDevice = this.VMSdevice;
                if (vmsDevice.IsNull() == true)
                {
                    vmsDevice = Logicals.VMSDevice.defaultDevice;
                }
                int handle = gonio._OpenExternalDevice(vmsDevice);

                // A handle of zero or below skips the whole run, so the device is never closed and
                // the state is not set to done.
                if (0 < handle)
                {
                    // One slot per element; the loop below writes slot idx only when a measurement
                    // is accepted.
                    TORDAVAN.UserClient.Data.FloatArray results = new TORDAVAN.UserClient.Data.FloatArray(NoElements, 1, 0);

                    // SEND
                    // 
                    // send LSPomes.03 CONTINUOUS111 HOLD1
                    // Brightness value

                    byte[] recvBuffer;
                    int resultCount;
                    // Every reply read below is given up to 5000 ms.
                    int timeout = 5000;
                    // One 32-byte buffer serves both frames: the setup frame fills 10 bytes and
                    // the image frame 21.
                    byte[] sndBuffer = new byte[32];
                    byte[] asciiBuffer = null;
                    int valPos = 0;
                    int sndBufferLen;

                    int sP = 0;
                    sndBuffer[sP++] = (byte)2; // N
                    sndBuffer[sP++] = (byte)0; // Address
                    sndBuffer[sP++] = (byte)3; // string length 
                    sndBuffer[sP++] = (byte)59;
                    sndBuffer[sP++] = (byte)0; // string length 
                    sndBuffer[sP++] = (byte)3; // string length 
                    sndBuffer[sP++] = (byte)59; // semicolon
                    sndBuffer[sP++] = (byte)1; // continuous
                    sndBuffer[sP++] = (byte)59; // semicolon

                    // Brightness from 1 to 255 is sent as is; zero, negative or larger values are
                    // sent as 255, e.g. 300 becomes 255.
                    if ((0 < this.Brightness) && (this.Brightness <= 255))
                    {
                        sndBuffer[sP++] = (byte)this.Brightness;
                    }
                    else
                    {
                        sndBuffer[sP++] = (byte)255;
                    }

                    sndBufferLen = sP;
                    gonio._SendExternalDevice(handle, sndBuffer, sndBufferLen);

                    // The reply to the setup frame is read before any image frame is sent.
                    resultCount = gonio._ReadExternelDevice(handle, out recvBuffer, timeout);

                    // SEND
                    //
                    // send 0001.bmp

                    sP = 0;
                    sndBuffer[sP++] = (byte)2; // N
                    sndBuffer[sP++] = (byte)0; // Address
                    sndBuffer[sP++] = (byte)(7); // string length 
                    sndBuffer[sP++] = (byte)59;
                    sndBuffer[sP++] = (byte)0; // string length 
                    sndBuffer[sP++] = (byte)(7 + 7); // string length 
                    sndBuffer[sP++] = (byte)59; // semicolon
                    sndBuffer[sP++] = (byte)1; // continuous
                    sndBuffer[sP++] = (byte)59; // semicolon

                    // valPos marks the four bytes that every later send overwrites with image
                    // number digits. The rest of the frame and sndBufferLen stay fixed for the
                    // remainder of the run.
                    valPos = sP;
                    sndBuffer[sP++] = (byte)48;
                    sndBuffer[sP++] = (byte)48;
                    sndBuffer[sP++] = (byte)48;
                    sndBuffer[sP++] = (byte)49; // filename
                    sndBuffer[sP++] = (byte)46;
                    sndBuffer[sP++] = (byte)98;
                    sndBuffer[sP++] = (byte)109;
                    sndBuffer[sP++] = (byte)112;
                    sndBuffer[sP++] = (byte)59; // semicolon
                    sndBuffer[sP++] = (byte)0; // null-terminator
                    sndBuffer[sP++] = (byte)59; // semicolon
                    sndBuffer[sP++] = (byte)0; // null-terminator

                    sndBufferLen = sP;

                    // LOOP
                    //
                    //      send filename
                    //      wait
                    //      measure
                    //      store value

                    General.ResultValue value = null;
                    bool retry;
                    int attempts;
                    int idx = 0;
                    float sum = 0.0f;

                    int hPos = 0;
                    int dir = 1;
                    int vNo = 0;

                    float startX = 0.0f;
                    // Half the grid span, so positions are centred on the table's start point.
                    // With step 10 and count 3 this gives 10, and Y runs 10, 0, -10 for hPos 0, 1,
                    // 2; a count of 1 gives 0.
                    float horStep = this.HorElementStep * (this.HorElementCount - 1) / 2.0f;
                    float verStep = this.VerElementStep * (this.VerElementCount - 1) / 2.0f;

                    float X = 0.0f;
                    float Y = 0.0f;
                    float Z = 0.0f;

                    if(this.MoveTable)
                    {
                        // The table position is read once, before any relative move in the loop.
                        gonio._ReadTablePosition();
                    }

                    // waitOffset stays 0, so each delay equals WaitMsec.
                    int waitOffset = 0;
                    int waitTime;
                    for (; idx < this.NoElements; idx++)
                    {
                        // Goto next position if necessary

                        if(this.MoveTable)
                        {
                            X = startX;
                            // Y and Z come only from the grid indices; X stays at startX, which is
                            // 0.
                            Y = horStep - (hPos * this.HorElementStep);
                            Z = verStep - (vNo * this.VerElementStep);
                            gonio._GotoXYZrelPosition(X, Y, Z);
                        }

                        // Send next lum image number

                        int imageNo;
                        if (this.MoveTable)
                        {
                            // Image numbers follow grid position, not visit order. With
                            // HorElementCount 3, the first element of row 1 is hPos 2, so imageNo
                            // is 1*3+2 = 5 and the frame carries 0006.
                            imageNo = vNo * this.HorElementCount + hPos;
                        }
                        else
                        {
                            imageNo = idx;
                        }

                        // The number is formatted to four digits from imageNo + 1, so image 0
                        // sends 0001. A value above 9999 yields more than four characters, of
                        // which only the first four are copied.
                        asciiBuffer = System.Text.Encoding.ASCII.GetBytes((imageNo + 1).ToString("0000"));

                        sP = valPos;
                        sndBuffer[sP++] = (byte)asciiBuffer[0];
                        sndBuffer[sP++] = (byte)asciiBuffer[1];
                        sndBuffer[sP++] = (byte)asciiBuffer[2];
                        sndBuffer[sP++] = (byte)asciiBuffer[3];

                        gonio._SendExternalDevice(handle, sndBuffer, sndBufferLen);

                        resultCount = gonio._ReadExternelDevice(handle, out recvBuffer, timeout);

                        // Delay measure
                        waitTime = this.WaitMsec - waitOffset;
                        // A WaitMsec of zero or below skips the delay.
                        if (0 < waitTime)
                        {
                            System.Threading.Thread.Sleep(waitTime);
                        }

                        // Measure until a valid value if obtained
                        retry = true;
                        attempts = 0;
                        // Up to 10 attempts: a null result retries at once, while a value of
                        // 0.00001 or less sleeps 100 ms first. If no attempt succeeds,
                        // results[idx] is left as initialised and nothing is added to sum.
                        while ((retry == true) && (attempts < 10))
                        {
                            value = gonio._Measure(false, true, null) as General.ResultValue;
                            if (value != null)
                            {
                                if (0.00001 < value.E)
                                {
                                    results[idx] = value.E;
                                    sum += value.E;
                                    retry = false;
                                }
                                else
                                {
                                    // spend some time waiting for init procedures to be completed!
                                    System.Threading.Thread.Sleep(100);
                                }
                            }
                            attempts++;
                        }

                        // Calculate next position?

                        if (this.MoveTable)
                        {
                            // Rows are walked back and forth. With HorElementCount 3, hPos goes 0,
                            // 1, 2; stepping to 3 flips dir to -1 and restarts at 3 + -1 = 2 on
                            // the next row, then 2, 1, 0. Stepping to -1 flips dir back and
                            // restarts at 0, so the turning column is visited on both rows.
                            hPos = hPos + dir;
                            if((hPos < 0) || (this.HorElementCount <= hPos))
                            {
                                dir = -dir;

                                if (dir < 0)
                                {
                                    hPos = this.HorElementCount + dir;
                                }
                                else
                                {
                                    hPos = 0;
                                }

                                vNo++;

                                // After the last row vNo wraps to 0, so a NoElements above
                                // HorElementCount * VerElementCount revisits the grid from the top
                                // row.
                                if (this.VerElementCount <= vNo)
                                {
                                    vNo = 0;
                                }
                            }
                        }
                    }

                    // The sum holds accepted element values only.
                    this.SumResult = sum;

                    // Goto center position again
                    if (this.MoveTable)
                    {
                        // The table returns to the zero relative position before the total
                        // measurement.
                        X = 0.0f;
                        Y = 0.0f;
                        Z = 0.0f;
                        gonio._GotoXYZrelPosition(X, Y, Z);
                    }

                    // Measure total

                    // Send next lum image number

                    asciiBuffer = System.Text.Encoding.ASCII.GetBytes((0).ToString("0000"));

                    // Image number 0 goes out as 0000, a number the element loop never sends
                    // because it adds 1.
                    sP = valPos;
                    sndBuffer[sP++] = (byte)asciiBuffer[0];
                    sndBuffer[sP++] = (byte)asciiBuffer[1];
                    sndBuffer[sP++] = (byte)asciiBuffer[2];
                    sndBuffer[sP++] = (byte)asciiBuffer[3];

                    gonio._SendExternalDevice(handle, sndBuffer, sndBufferLen);

                    resultCount = gonio._ReadExternelDevice(handle, out recvBuffer, timeout);

                    // Delay measure
                    waitTime = this.WaitMsec - waitOffset;
                    if (0 < waitTime)
                    {
                        System.Threading.Thread.Sleep(waitTime);
                    }

                    // Measure until a valid value if obtained
                    retry = true;
                    attempts = 0;
                    // The same retry rule applies; if every attempt fails, TotalResult keeps
                    // whatever value it held before.
                    while ((retry == true) && (attempts < 10))
                    {
                        General.ResultValue totalValue = gonio._Measure(false, true, null) as General.ResultValue;
                        if (totalValue != null)
                        {
                            // value is shared with the element loop, so the packed distance and
                            // unit come from the last non-null result of either loop.
                            value = totalValue;
                            if (0.00001 < value.E)
                            {
                                this.TotalResult = value.E;
                                retry = false;
                            }
                            else
                            {
                                // spend some time waiting for init procedures to be completed!
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                        attempts++;
                    }
                    // This replaces the maxValue taken from the initial point measurement.
                    this.maxValue = this.TotalResult;

                    // value comes from the last measurement that returned a result; if no attempt
                    // returned one, it is null here.
                    if (value != null)
                    {
                        // Distance, unit and every element slot are packed into the Data blob that
                        // ExportExcelData later unpacks.
                        TORDAVAN.UserClient.Data.Blocks.FloatData measureData = new TORDAVAN.UserClient.Data.Blocks.FloatData(value.Distance, value.Unit, results);
                        this.Data = measureData.Pack();
                    }

                    // CLOSE

                    gonio._CloseExternalDevice(handle);

                    this.m_ExecuteState = TORDAVAN.UserClient.Datatypes.CommandState.csDone;
                }
            }

            return(this.StopExecuting(labor));
        }

        /// <summary>
        /// Returns true without writing when a valid dedicatedObjectID names another object.
        /// Returns false when the context is null or Data does not unpack as FloatData. Otherwise
        /// it writes a sheet named after the command, with a heading row, one row per element, then
        /// Sum and Total.
        /// </summary>
        public virtual bool ExportExcelData(ExportExcelContext context, ObjectID dedicatedObjectID)
        {
            if (dedicatedObjectID.IsValid() == true)
            {
                if (dedicatedObjectID.Equals(this.ObjectID) == false)
                {
                    return (true);
                }
            }

            TORDAVAN.UserClient.Data.Blocks.FloatData block = TORDAVAN.UserClient.Data.Blocks.BlockData.TryUnpack(this.Data, this.Scope) as TORDAVAN.UserClient.Data.Blocks.FloatData;

            if (context == null || block == null)
            {
                return (false);
            }

            IXLWorksheet ws = context.NewWorkSheet(this.Name, false);
            if (ws == null)
            {
                return (false);
            }

            int row = 1;
            int col = 1;

            // Table headings
            ws.Cell(row, col + 0).SetValue("Index");
            ws.Cell(row, col + 1).SetValue("Value");
            row++;

            // Formats span row 2 to block.Length + 3, covering the element rows plus the Sum and
            // Total rows. With 4 elements, data fill rows 2 to 5, Sum is row 6 and Total is row 7.
            IXLRange index = ws.Range(row, col, block.Length + 3, col);
            index.Style.NumberFormat.Format = "0";
            IXLRange values = ws.Range(row, col + 1, block.Length + 3, col + 1);
            values.Style.NumberFormat.Format = "0.0000";
            int prec = 4;

            for (int n = 0; n < block.Length; n++)
            {
                // The 1-based index matches the image number sent for that element when the table
                // does not move.
                ws.Cell(row, col + 0).SetValue(n+1);
                // Rounding to 4 places matches the "0.0000" format applied above.
                ws.Cell(row, col + 1).SetValue(Math.Round(block[n], prec));
                row++;
            }

            ws.Cell(row, col + 0).SetValue("Sum");
            ws.Cell(row, col + 1).SetValue(Math.Round(this.SumResult, prec));
            row++;
            ws.Cell(row, col + 0).SetValue("Total");
            ws.Cell(row, col + 1).SetValue(Math.Round(this.TotalResult, prec));

            // The sheet is closed before reporting success.
            context.CloseWorkSheet();
            return (true);

        }

        /// <summary>
        /// Every _prop_ getter creates its property on first use through _CreateProperty with the
        /// field GUID, then caches it. Every setter replaces the cached property object, and the
        /// plain property reads and writes its Value.
        /// </summary>
        public virtual IValueProperty<ObjectID> _prop_VMSdevice
        {
            get
            {
                if (this._m_prop_VMSdevice == null)
                {
                    this._CreateProperty<IValueProperty<ObjectID>>(_fieldID_VMSdevice, ref this._m_prop_VMSdevice);
                }
                return this._m_prop_VMSdevice;
            }
            set
            {
                this._m_prop_VMSdevice = value;
            }
        }
        public ObjectID VMSdevice
        {
            get { return this._prop_VMSdevice.Value; }
            set { this._prop_VMSdevice.Value = value; }
        }

        public virtual IValueProperty<int> _prop_NoElements
        {
            get
            {
                if (this._m_prop_NoElements == null)
                {
                    this._CreateProperty<IValueProperty<int>>(_fieldID_NoElements, ref this._m_prop_NoElements);
                }
                return this._m_prop_NoElements;
            }
            set
            {
                this._m_prop_NoElements = value;
            }
        }
        /// <summary>
        /// Sets both the result array length and the number of loop passes; zero or less runs no
        /// element step and leaves SumResult at 0.
        /// </summary>
        public int NoElements
        {
            get { return this._prop_NoElements.Value; }
            set { this._prop_NoElements.Value = value; }
        }

        public virtual IValueProperty<int> _prop_Brightness
        {
            get
            {
                if (this._m_prop_Brightness == null)
                {
                    this._CreateProperty<IValueProperty<int>>(_fieldID_Brightness, ref this._m_prop_Brightness);
                }
                return this._m_prop_Brightness;
            }
            set
            {
                this._m_prop_Brightness = value;
            }
        }
        public int Brightness
        {
            get { return this._prop_Brightness.Value; }
            set { this._prop_Brightness.Value = value; }
        }

        public virtual IValueProperty<int> _prop_WaitMsec
        {
            get
            {
                if (this._m_prop_WaitMsec == null)
                {
                    this._CreateProperty<IValueProperty<int>>(_fieldID_WaitMsec, ref this._m_prop_WaitMsec);
                }
                return this._m_prop_WaitMsec;
            }
            set
            {
                this._m_prop_WaitMsec = value;
            }
        }
        /// <summary>
        /// Delay in milliseconds between each image frame's reply and its measurement, used for
        /// every element and for the total.
        /// </summary>
        public int WaitMsec
        {
            get { return this._prop_WaitMsec.Value; }
            set { this._prop_WaitMsec.Value = value; }
        }

        public virtual IValueProperty<float> _prop_TotalResult
        {
            get
            {
                if (this._m_prop_TotalResult == null)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_TotalResult, ref this._m_prop_TotalResult);
                }
                return this._m_prop_TotalResult;
            }
            set
            {
                this._m_prop_TotalResult = value;
            }
        }
        /// <summary>
        /// Set from the image-0 measurement and copied into maxValue at the end of Execute.
        /// </summary>
        public float TotalResult
        {
            get { return this._prop_TotalResult.Value; }
            set { this._prop_TotalResult.Value = value; }
        }

        public virtual IValueProperty<float> _prop_SumResult
        {
            get
            {
                if (this._m_prop_SumResult == null)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_SumResult, ref this._m_prop_SumResult);
                }
                return this._m_prop_SumResult;
            }
            set
            {
                this._m_prop_SumResult = value;
            }
        }
        public float SumResult
        {
            get { return this._prop_SumResult.Value; }
            set { this._prop_SumResult.Value = value; }
        }

        public virtual IValueProperty<BlobData> _prop_Data
        {
            get
            {
                if (this._m_prop_Data == null)
                {
                    this._CreateProperty<IValueProperty<BlobData>>(_fieldID_Data, ref this._m_prop_Data);
                }
                return this._m_prop_Data;
            }
            set
            {
                this._m_prop_Data = value;
            }
        }
        /// <summary>
        /// Packed FloatData from the last completed run; emptied by Reset and unpacked by
        /// ExportExcelData.
        /// </summary>
        public BlobData Data
        {
            get { return this._prop_Data.Value; }
            set { this._prop_Data.Value = value; }
        }

        public virtual IValueProperty<float> _prop_HorElementStep
        {
            get
            {
                if (this._m_prop_HorElementStep == null)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_HorElementStep, ref this._m_prop_HorElementStep);
                }
                return this._m_prop_HorElementStep;
            }
            set
            {
                this._m_prop_HorElementStep = value;
            }
        }
        /// <summary>
        /// Table distance between columns; it takes effect only when MoveTable is set.
        /// </summary>
        public float HorElementStep
        {
            get { return this._prop_HorElementStep.Value; }
            set { this._prop_HorElementStep.Value = value; }
        }

        public virtual IValueProperty<int> _prop_HorElementCount
        {
            get
            {
                if (this._m_prop_HorElementCount == null)
                {
                    this._CreateProperty<IValueProperty<int>>(_fieldID_HorElementCount, ref this._m_prop_HorElementCount);
                }
                return this._m_prop_HorElementCount;
            }
            set
            {
                this._m_prop_HorElementCount = value;
            }
        }
        public int HorElementCount
        {
            get { return this._prop_HorElementCount.Value; }
            set { this._prop_HorElementCount.Value = value; }
        }

        public virtual IValueProperty<float> _prop_VerElementStep
        {
            get
            {
                if (this._m_prop_VerElementStep == null)
                {
                    this._CreateProperty<IValueProperty<float>>(_fieldID_VerElementStep, ref this._m_prop_VerElementStep);
                }
                return this._m_prop_VerElementStep;
            }
            set
            {
                this._m_prop_VerElementStep = value;
            }
        }
        public float VerElementStep
        {
            get { return this._prop_VerElementStep.Value; }
            set { this._prop_VerElementStep.Value = value; }
        }

        public virtual IValueProperty<int> _prop_VerElementCount
        {
            get
            {
                if (this._m_prop_VerElementCount == null)
                {
                    this._CreateProperty<IValueProperty<int>>(_fieldID_VerElementCount, ref this._m_prop_VerElementCount);
                }
                return this._m_prop_VerElementCount;
            }
            set
            {
                this._m_prop_VerElementCount = value;
            }
        }
        public int VerElementCount
        {
            get { return this._prop_VerElementCount.Value; }
            set { this._prop_VerElementCount.Value = value; }
        }

        public virtual IValueProperty<bool> _prop_MoveTable
        {
            get
            {
                if (this._m_prop_MoveTable == null)
                {
                    this._CreateProperty<IValueProperty<bool>>(_fieldID_MoveTable, ref this._m_prop_MoveTable);
                }
                return this._m_prop_MoveTable;
            }
            set
            {
                this._m_prop_MoveTable = value;
            }
        }
        /// <summary>
        /// When false, the table never moves and image numbers follow the loop index.
        /// </summary>
        public bool MoveTable
        {
            get { return this._prop_MoveTable.Value; }
            set { this._prop_MoveTable.Value = value; }
        }

    }
}
