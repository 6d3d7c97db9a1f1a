namespace TORDAVAN.UserClient.Datatypes
{
	
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
    using VELNENEX.Core;
	using static VELNENEX.Core.Types.Blob;

	public partial class AngleSensorType: VELNENEX.Core.Singleton
	{
		private const string ClassIDString = "d3ae69cd-2c29-4f98-860f-18cc71665a18";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        new public static readonly VELNENEX.Core.ObjectID _ClassID = new VELNENEX.Core.ObjectID("d3ae69cd-2c29-4f98-860f-18cc71665a18");

        public static readonly VELNENEX.Core.ObjectID AngleSensorDefault = VELNENEX.Core.ObjectID.Null;
        public static readonly VELNENEX.Core.ObjectID AngleSensor0360 = new VELNENEX.Core.ObjectID("d6a66e01-554c-4050-b9b7-265974667d76");
        public static readonly VELNENEX.Core.ObjectID AngleSensorPM180 = new VELNENEX.Core.ObjectID("444d4f96-b950-4a40-9e63-3d24f148a751");
        public static readonly VELNENEX.Core.ObjectID AngleSensorPM360 = new VELNENEX.Core.ObjectID("68714c3b-7dc8-40f5-8bb1-07415db90a61");
        public static readonly VELNENEX.Core.ObjectID AngleSensorAutomatic = new VELNENEX.Core.ObjectID("fff8978b-e75a-43ca-b6b1-8acf8512d649");

        /// <summary>
        /// Instance constructor.
        /// </summary>
        public AngleSensorType(VELNENEX.Core.IComplexProperty parent): base(parent)
		{
		}

		/// <summary>
		/// Child OIDs
		/// </summary>
		public static readonly System.Guid _fieldID_LookupTableNegative = new System.Guid("6473f7b2-d0e4-407d-a027-f40e7f845fbd");
		public static readonly System.Guid _fieldID_LookupTablePositive = new System.Guid("00ad9a0c-3be8-4426-a97d-4fb53c54c6f1");

		private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_LookupTableNegative = null;
		private VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _m_prop_LookupTablePositive = null;

        public static bool ReadCSVvalues(string filepath, out double[] values, out int direction)
        {
            values = null;
            direction = 0;
            double maxValueRead = double.MinValue;
            var valueStorage = new List<double>();

            try
            {
                using(TextReader sr = new StreamReader(filepath, System.Text.Encoding.UTF8))
                {
                    string data = sr.ReadLine(); //skip header
                    int lineIdx = 1;
                    int lastActualIdx = -1;
                    double lastValue1 = 0;
                    double lastValue2 = 0;
                    while ((data = sr.ReadLine()) != null)
                    {
                        double prev1 = lastValue1;
                        double prev2 = lastValue2;
                        lineIdx++;

                        if (string.IsNullOrEmpty(data))
                        {
                            continue;
                        }
                        var lineContent = data.Split(';');
                        if(lineContent.Length < 3)
                        {
                            Log.Error($"Reading file {filepath} at line {lineIdx}");
                            return false;
                        }

                        //index could contain + or -
                        var idxAsString = lineContent[0];
                        var direction2 = 1;
                        if (0 < idxAsString.Length && idxAsString[0] == '-')
                        {
                            idxAsString = lineContent[0].Substring(1);
                            direction2 = -1;
                        }
                        if (0 == direction)
                        {
                            //there was no "direction" yet. Now: first value
                            direction = direction2;
                        }
                        else if (direction != direction2)
                        {
                            Log.Error($"Reading file {filepath} at line {lineIdx} wrong direction: {lineContent[0]}");
                            return false;
                        }


                        // detect wrong indexes -> bailout
                        if (!int.TryParse(idxAsString, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out int actualIdx))
                        {
                            Log.Error($"Reading file {filepath} at line {lineIdx} part 1 index: {lineContent[0]}");
                            return false;
                        }
                        if (actualIdx != lastActualIdx + 1)
                        {
                            Log.Error($"Reading file {filepath} at line {lineIdx} part 1 index not in sequence: {idxAsString} != {lastActualIdx+1}");
                            return false;
                        }
                        //ok, was good
                        lastActualIdx = actualIdx;

                        if (!double.TryParse(lineContent[1].Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value1))
                        {
                            Log.Error($"Reading file {filepath} at line {lineIdx} part 2 first double: {lineContent[1]}");
                            return false;

                        }
                        if (!double.TryParse(lineContent[2].Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value2))
                        {
                            Log.Error($"Reading file {filepath} at line {lineIdx} part 3 second double: {lineContent[2]}");
                            return false;
                        }

                        if (value2 < value1)
                        {
                            Log.Error($"Reading file {filepath} at line {lineIdx} part 2+3 first double greater than second double: {lineContent[1]} > {lineContent[2]}");
                            return false;
                        }
                        lastValue1 = value1;
                        lastValue2 = value2;

                        double diff = direction < 0 ? Math.Abs(value2 - prev1) : Math.Abs(value1 - prev2);
                        double abs1 = Math.Abs(value1);
                        if (maxValueRead < abs1)
                        {
                            maxValueRead = abs1;
                        }
                        valueStorage.Add(value1);
                        if (2 < lineIdx && 1e-9 < diff)
                        {
                            Log.Warn($"Difference to last value: {diff} line {lineIdx}:{data}");
                        }

                    }
                }

                while (999 < maxValueRead)
                {
                    //to much, values maybe in /10
                    maxValueRead = double.MinValue;
                    for (var i = valueStorage.Count; 0 < i;)
                    {
                        i--;
                        valueStorage[i] /= 10;
                        double abs1 = Math.Abs(valueStorage[i]);
                        if (maxValueRead < abs1)
                        {
                            maxValueRead = abs1;
                        }
                    }
                }
                Log.Info($"maximum value: {maxValueRead}");
                values = valueStorage.ToArray();
            }
            catch(Exception ex)
            {
                Log.Error($"Reading file "+filepath+" : "+ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Negative ASA lookup values
        /// </summary>
        virtual public VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_LookupTableNegative
		{
			get 
			{
				if (_m_prop_LookupTableNegative == null)
				{
					_CreateProperty(_fieldID_LookupTableNegative, ref _m_prop_LookupTableNegative);
				}

				return _m_prop_LookupTableNegative;
			}
			set
			{
				_m_prop_LookupTableNegative = value;
			}
		}

		/// <summary>
		/// Negative ASA lookup values
		/// </summary>
		public VELNENEX.Core.Types.Blob.BlobData LookupTableNegative
		{
			get
			{
				return _prop_LookupTableNegative.Value;
			}

			set
			{
				_prop_LookupTableNegative.Value = value;
			}
		}

 		/// <summary>
		/// Positive ASA lookup values
		/// </summary>
		virtual public VELNENEX.Core.IValueProperty<VELNENEX.Core.Types.Blob.BlobData> _prop_LookupTablePositive
		{
			get 
			{
				if (_m_prop_LookupTablePositive == null)
				{
					_CreateProperty(_fieldID_LookupTablePositive, ref _m_prop_LookupTablePositive);
				}

				return _m_prop_LookupTablePositive;
			}
			set
			{
				_m_prop_LookupTablePositive = value;
			}
		}

		/// <summary>
		/// Positive ASA lookup values
		/// </summary>
		public VELNENEX.Core.Types.Blob.BlobData LookupTablePositive
		{
			get
			{
				return _prop_LookupTablePositive.Value;
			}

			set
			{
				_prop_LookupTablePositive.Value = value;
			}
		}
	}
}
