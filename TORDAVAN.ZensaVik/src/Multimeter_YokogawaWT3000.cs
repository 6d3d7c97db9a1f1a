using log4net;
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using Tools.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Power meter with m_elements inputs, each configured to report four values: U, I, P and
    /// lambda. Readings return the values of the active element only.
    /// </summary>
    public class Multimeter_YokogawaWT3000 : MultimeterUnit
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected int m_elements;
        protected int m_activeElement;
        public bool IsInitialized;
        private const int m_itemsPerElement = 4;

        public Multimeter_YokogawaWT3000(IOAdapter adapter, double shunt, int elements, int activeElement)
            : base(adapter, shunt)
        {
            // At least one element; the active element is clamped against this count, so it must
            // be set first.
            m_elements = elements < 1 ? 1 : elements;
            _SetActiveElement(activeElement);
        }

        public override bool _Open()
        {
            // Cleared so that readings fail until _Initialize succeeds again.
            IsInitialized = false;
            if (!base._Open())
                return false;
            m_string = m_Adapter._PromptReadASCII("*IDN?", 2000, 0x00);
            // An empty identification reply counts as not connected.
            if (string.IsNullOrWhiteSpace(m_string))
            {
                Log.Warn("NOT connected to Yokogawa WT3000.");
                return false;
            }
            else
            {
                Log.Info($"Connected to {m_string}");
            }
            return true;
        }

        public override void _Close()
        {
            base._Close();
            IsInitialized = false;
        }

        public override bool _Initialize()
        {
            Log.Info("Initialize WT3000...");
            var sb = new StringBuilder();
            var setup = new StringBuilder();
            sb.Append(":NUMERIC:NORMAL:");
            for (int i = 0; i < m_elements; i++)
            {
                // Item numbers are 1-based and grouped by element: element i + 1 takes items 4i +
                // 1 to 4i + 4, e.g. with two elements element 2 gets ITEM5 U,2 to ITEM8 LAMBDA,2.
                sb.Append($"ITEM{m_itemsPerElement * i + 1} U,{i + 1}; ITEM{m_itemsPerElement * i + 2} I,{i + 1}; ITEM{m_itemsPerElement * i + 3} P,{i + 1}; ITEM{m_itemsPerElement * i + 4} LAMBDA,{i + 1}");
                if (i < m_elements - 1) sb.Append("; ");
            }
            string[] cmds = new string[] {
                ":NUMERIC:FORMAT ASCII",                // ascii format
                $":NUMERIC:NORMAL:NUMBER {m_itemsPerElement * m_elements}",// 4 values per element (voltage, current, power, power factor)
                sb.ToString(),                          // configure items of all elements
                ":INPUT:VOLT:AUTO:ALL ON",              // set adaptive Umessbereich
                ":INPUT:CURRENT:AUTO:ALL ON"            // set adaptive Imessbereich
            };

            // Commands are written one by one with a 100 ms pause after each; setup only collects
            // them for the log.
            foreach (string cmd in cmds)
            {
                if (setup.Length > 0) setup.Append("; ");
                setup.Append(cmd);
                m_Adapter._WriteAsciiString(cmd);
                System.Threading.Thread.Sleep(100);
            }
            Log.Info($"Init sequence: {setup}");
            // Every item is read back; any reply that does not match the configuration written
            // above fails initialization.
            for (int i = 0; i < m_itemsPerElement * m_elements; i++)
            {
                m_string = m_Adapter._PromptReadASCII($":NUMERIC:NORMAL:ITEM{i + 1}?", 2000, 0x00);
                string[] items = m_string.Split(',');
                if (items.Length < 2)
                {
                    Log.Error($"Initialize failed: Unknown configuration for item {i + 1}: >{m_string}<");
                    return false;
                }
                var element = 1 + i / m_itemsPerElement;
                // The second field of the reply must end with the element number of this item.
                if (!items[1].EndsWith(element.ToString("F0")))
                {
                    Log.Error($"Initialize failed: Wrong configuration for item {i + 1}: >{m_string}<. Expected element {element}");
                    return false;
                }
                switch (i % m_itemsPerElement)
                {
                    case 0:
                        if (!items[0].EndsWith("U"))
                        {
                            Log.Error($"Initialize failed: Wrong configuration for item {i + 1}: >{m_string}<. Expected voltage >U<.");
                            return false;
                        }
                        break;
                    case 1:
                        if (!items[0].EndsWith("I"))
                        {
                            Log.Error($"Initialize failed: Wrong configuration for item {i + 1}: >{m_string}<. Expected current >I<.");
                            return false;
                        }
                        break;
                    case 2:
                        if (!items[0].EndsWith("P"))
                        {
                            Log.Error($"Initialize failed: Wrong configuration for item {i + 1}: >{m_string}<. Expected power >P<.");
                            return false;
                        }
                        break;
                    default:
                        // The function name is accepted both as LAMB and as LAMBDA.
                        if (!items[0].EndsWith("LAMB") && !items[0].EndsWith("LAMBDA"))
                        {
                            Log.Error($"Initialize failed: Wrong configuration for item {i + 1}: >{m_string}<. Expected power factor >LAMBDA<.");
                            return false;
                        }
                        break;
                }
            }
            Log.Info($"Configured to: {m_string}");
            // Must be true before the test read, because ReadMulti returns false while not
            // initialized; the read then sets the final state.
            IsInitialized = true;
            IsInitialized = ReadMultiLocal(out float U, out float I, out float P, out float lambda);
            if (IsInitialized)
                Log.Info($"WT3000 OK. U = {U} V; I = {I} A; P = {P} W; lambda = {lambda}");
            else
                Log.Error("Initialize WT3000 failed.");
            return IsInitialized;
        }

        public void _SetActiveElement(int channel)
        {
            // Clamped to 1 to m_elements, e.g. 0 becomes 1 and 5 with three elements becomes 3.
            if (channel < 1)
            {
                m_activeElement = 1;
            }
            else if (channel > m_elements)
            {
                m_activeElement = m_elements;
            }
            else
            {
                m_activeElement = channel;
            }
            Log.Info($"Yokogawa WT3000 active element: {m_activeElement}");
        }

        public override float _MeasureU()
        {
            ReadMultiLocal(out float U, out float I, out float P, out float lambda);
            return U;
        }

        public override float _MeasureI()
        {
            ReadMultiLocal(out float U, out float I, out float P, out float lambda);
            return I;
        }

        public override float _MeasureP(float defaultpower)
        {
            ReadMultiLocal(out float U, out float I, out float P, out float lambda);
            return P;
        }

        public override float _MeasurePF(float defaultpowerfactor)
        {
            ReadMultiLocal(out float U, out float I, out float P, out float lambda);
            return lambda;
        }

        private bool ReadMultiLocal(out float measureU, out float measureI, out float measureP, out float measureLambda)
        {
            measureU = float.NaN;
            measureI = float.NaN;
            measureP = float.NaN;
            measureLambda = float.NaN;
            bool isOk = ReadMulti(out measureU, out measureI, out measureP, out measureLambda);
            // Returns the meter to local after every read, also after a failed one.
            m_Adapter._Local();
            return isOk;
        }

        private bool ReadMulti(out float measureU, out float measureI, out float measureP, out float measureLambda)
        {
            measureU = float.NaN;
            measureI = float.NaN;
            measureP = float.NaN;
            measureLambda = float.NaN;
            // Before initialization no query is sent and all four values stay NaN.
            if (!IsInitialized) return false;
            m_string = m_Adapter._PromptReadASCII(
                ":NUMERIC:NORMAL:VALUE?",
                2000,
                0x00);
            string[] measures = m_string.Split(',');
            // The reply must hold exactly four values per configured element; any other count is
            // rejected.
            if (measures.Length != m_itemsPerElement * m_elements)
            {
                Log.Error($"Unknown data format. Expected {m_itemsPerElement * m_elements} values. Read {measures.Length} values in >{m_string}<.");
                return false;
            }
            // The active element's values start at index 4 × (active - 1), e.g. element 2 reads
            // indices 4 to 7. A value that does not parse becomes 0 and the read still returns
            // true.
            float.TryParse(measures[m_itemsPerElement * (m_activeElement - 1) + 0],
                NumberStyles.Float,
                Util.nfi_us,
                out measureU);
            float.TryParse(measures[m_itemsPerElement * (m_activeElement - 1) + 1],
                NumberStyles.Float,
                Util.nfi_us,
                out measureI);
            float.TryParse(measures[m_itemsPerElement * (m_activeElement - 1) + 2],
                NumberStyles.Float,
                Util.nfi_us,
                out measureP);
            float.TryParse(measures[m_itemsPerElement * (m_activeElement - 1) + 3],
                NumberStyles.Float,
                Util.nfi_us,
                out measureLambda);
            return true;
        }
    }
}
