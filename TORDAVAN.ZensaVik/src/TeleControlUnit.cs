using System.Collections.Generic;
using System.Reflection;
using log4net;
using TORDAVAN.General;
using Tools.General.IOAdapter;

namespace TORDAVAN.ZensaVik
{
    /// <summary>
    /// Abstract base class for TeleControlUnit Device for photo radiometer control
    /// </summary>
    public abstract class TeleControlUnit : Device
    {
        protected const string TelecontrolReady = "Telecontrol ready";
        protected const string TelecontrolStart = "Press Start to control";
        protected const string TelecontrolAdjustCCT = "Press Keys to move CCT";
        protected const string TelecontrolStop = "Telecontrol is off";

        /// <summary>
        /// When true, _SendText appends CR LF to every non-empty text.
        /// </summary>
        protected bool sendStringWithCR = false;

        /// <summary>
        ///    Char-wise control commands sent as ASCII
        /// </summary>
        public Dictionary<char, KeyType> m_CharMap;

        /// <summary>
        ///    Text-wise control commands sent via SCPI or ASCII
        /// </summary>
        public Dictionary<string, KeyType> m_KeyMap;

        public enum NumType
        {
            Unknown = 0,
            Start = 1,
            Minus = 2,
            Punkt = 7,
            Null = 13,
            Eins = 8,
            Zwei = 14,
            Drei = 20,
            Vier = 9,
            Fünf = 15,
            Sechs = 21,
            Sieben = 10,
            Acht = 16,
            Neun = 22,
            Delete = 19,

        };

        public enum ScreenType
        {
            NotSet = 0,
            MainGonioFunctions = 1,
            AdjustMovingTable = 2
        }

        public enum KeyType
        {
            Unknown = 0,
            Start = 1,
            Left = 2,
            Down = 3,
            F1 = 4,
            Unit = 5,
            Head = 6,
            Zero = 7,
            HorStop = 8,
            VerStop = 9,
            F2 = 10,
            OffsetClear = 11,
            OffsetSet = 12,
            Adjust = 13,
            Right = 14,
            Up = 15,
            F3 = 16,
            SwitchLamps = 17,
            Aiming = 18,
            StopAll = 19,
            MoveToX = 20,
            MoveToY = 21,
            F4 = 22,
            LampOff = 23,
            LampOn = 24,
            ShowFkt1 = 25,
            ShowFkt2 = 26,
            ShowFkt3 = 27,
            ShowFkt4 = 28,
            ShowFkt5 = 29,
            ShowFkt6 = 30,
            ShowFkt7 = 31,
            ShowFkt8 = 32,
            ShowFkt9 = 33,
            ShowFkt10 = 34,
            ShowFkt11 = 35,
            ShowFkt12 = 36,
            MoveFkt = 37,
            MoveHV = 38,
            OffsetToggle = 39,
            HorPlus90 = 40,
            HorHome = 41,
            HorMinus90 = 42,
            MirrorToggle = 43,
            CCT_Xminus = 44,
            CCT_Xplus = 45,
            CCT_Yminus = 46,
            CCT_Yplus = 47,
            CCT_Zminus = 48,
            CCT_Zplus = 49,
            CCT_Zero = 50,
            CCT_Init = 51,
            /// <summary>
            /// Exit is reachable only through the text "EXIT" and has no single-character code.
            /// </summary>
            Exit = 52,
            /// <summary>
            /// Values from here on have no entry in either map, so _GetKey never returns them.
            /// </summary>
            EndOfPredefinedCommands = 53,
            TimerRead = 54,
            CloseThread = 55
        };

        /// <summary>
        /// These values differ from the matching KeyType values (CCTXminus is 9, KeyType.CCT_Xminus
        /// is 44), so casting between the two enums does not preserve the key.
        /// </summary>
        public enum CCTKeyType
        {
            Unknown = 0,
            CCTXminus = 9,
            CCTXplus = 8,
            CCTYminus = 15,
            CCTYplus = 14,
            CCTZminus = 3,
            CCTZplus = 2,
            CCTzero = 21,
            CCTinit = 20
        };

        public delegate void CommandReceivedEventHandler(KeyData keydata, string parameter );
        public event CommandReceivedEventHandler CommandReceived;
        public char GradZeichen = 'ß';

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public class KeyData
        {
            public KeyType KeyType;
            public KeyData(KeyType key)
            {
                KeyType = key;
            }
        }
        /// <summary>
        /// This is the fixed capacity of m_recvBuffer. It is allocated once in the constructor.
        /// </summary>
        protected const int BufferSize = 128;
        protected byte[] m_recvBuffer;
        protected int m_recvLength;
        protected ScreenType m_Screen;
        protected System.Diagnostics.Stopwatch m_Stopwatch;

        protected ScreenType m_ActiveScreen;
        protected Stack<ScreenType> m_ScreenStack;


        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so adding the same character or text twice
        /// fails at construction. Sharing one KeyType among several keys is allowed.
        /// </summary>
        protected TeleControlUnit(IOAdapter adapter)
        {
            m_CharMap = new Dictionary<char, KeyType>();
            m_CharMap.Add('a', KeyType.Start);//Start/Stop menu
            m_CharMap.Add('b', KeyType.Left);
            m_CharMap.Add('c', KeyType.Down);
            m_CharMap.Add('d', KeyType.F1);//F1				
            m_CharMap.Add('e', KeyType.Unit);//switch unit
            m_CharMap.Add('f', KeyType.Head);//switch head
            m_CharMap.Add('g', KeyType.Zero);//Gonio-Offset ausschalten und Offset auf Null setzen
            m_CharMap.Add('h', KeyType.HorStop);//Horizontale Bewegung anhalten
            m_CharMap.Add('i', KeyType.VerStop);//Vertikale Bewegung anhalten
            m_CharMap.Add('j', KeyType.F2);//F2
            m_CharMap.Add('k', KeyType.OffsetClear);//Offset auf Null setzen
            m_CharMap.Add('l', KeyType.OffsetSet);//aktuellen Gonio-Wert als Offset setzen
            m_CharMap.Add('m', KeyType.Adjust);//Justierung starten
            m_CharMap.Add('n', KeyType.Right);//Gonio Function Left/Right
            m_CharMap.Add('o', KeyType.Up);//Gonio Function Up/Down
            m_CharMap.Add('p', KeyType.F3);//F3
            m_CharMap.Add('q', KeyType.SwitchLamps);//Umschaltung beider Heads
            m_CharMap.Add('r', KeyType.Aiming);//aiming lamp toggle
            m_CharMap.Add('s', KeyType.StopAll);//Alle Bewegungen anhalten
            m_CharMap.Add('t', KeyType.MoveToX);//moving table to x-axis
            m_CharMap.Add('u', KeyType.MoveToY);//moving table to y-axis
            m_CharMap.Add('v', KeyType.F4);//F4
            m_CharMap.Add('w', KeyType.LampOff);//ausschalten der Lampenspannung 300 bzw. 1200 W
            m_CharMap.Add('x', KeyType.LampOn);//einschalten der Lampenspannung 300 bzw. 1200 W
            m_CharMap.Add('1', KeyType.ShowFkt1);//SOLL3.VAR
            m_CharMap.Add('2', KeyType.ShowFkt2);//SOLL2.VAR
            m_CharMap.Add('3', KeyType.ShowFkt3);//SOLL1.VAR
            m_CharMap.Add('4', KeyType.ShowFkt4);//SOLL1.GON
            m_CharMap.Add('5', KeyType.ShowFkt5);//SOLL2.GON
            m_CharMap.Add('6', KeyType.ShowFkt6);//SOLL3.GON
            m_CharMap.Add('7', KeyType.ShowFkt7);//PUNKT.VAR
            m_CharMap.Add('8', KeyType.ShowFkt8);//STANDRED.VAR
            m_CharMap.Add('9', KeyType.ShowFkt9);//STANDLED.VAR
            m_CharMap.Add('{', KeyType.ShowFkt10);//SADA.VAR
            m_CharMap.Add('|', KeyType.ShowFkt11);//SADB.VAR
            m_CharMap.Add('}', KeyType.ShowFkt12);//SADC.VAR
            m_CharMap.Add('<', KeyType.MoveHV);//move H and V to offset
            // '<' maps to MoveHV and '>' maps to MoveFkt.
            m_CharMap.Add('>', KeyType.MoveFkt);//move H or V to offset	
            m_CharMap.Add('O', KeyType.OffsetToggle); //toggle offset on/off			
            m_CharMap.Add('T', KeyType.MirrorToggle); //toggle mirror on/off			
            m_CharMap.Add('L', KeyType.Left);//<-
            m_CharMap.Add('R', KeyType.Right);//->
            m_CharMap.Add('D', KeyType.Down);//down
            m_CharMap.Add('U', KeyType.Up);//up
            m_CharMap.Add('H', KeyType.HorHome); //Null Grad Horizontal
            m_CharMap.Add('M', KeyType.HorMinus90); //-90° Grad Horizontal
            m_CharMap.Add('P', KeyType.HorPlus90); //+90° Grad Horizontal
            m_CharMap.Add('I', KeyType.CCT_Init); //Init CCT
            m_CharMap.Add('Z', KeyType.CCT_Zero); //Reset CCT
            m_CharMap.Add('A', KeyType.CCT_Xplus); //X+ CCT
            m_CharMap.Add('B', KeyType.CCT_Yplus); //Y+ CCT
            m_CharMap.Add('C', KeyType.CCT_Zplus); //Z+ CCT
            m_CharMap.Add('E', KeyType.CCT_Xminus); //X- CCT
            m_CharMap.Add('F', KeyType.CCT_Yminus); //Y- CCT
            m_CharMap.Add('G', KeyType.CCT_Zminus); //Z- CCT

            m_KeyMap = new Dictionary<string, KeyType>();
            m_KeyMap.Add("START", KeyType.Start);
            m_KeyMap.Add("EXIT", KeyType.Exit);
            // Several texts share a KeyType with another entry, such as "H-" and "LDH-" both
            // giving Left.
            m_KeyMap.Add("H-", KeyType.Left);
            m_KeyMap.Add("V-", KeyType.Down);
            m_KeyMap.Add("F1", KeyType.F1);
            m_KeyMap.Add("CAL", KeyType.Unit);
            m_KeyMap.Add("HEAD", KeyType.Head);
            m_KeyMap.Add("ZERO", KeyType.Zero);
            m_KeyMap.Add("HSTOP", KeyType.HorStop);
            m_KeyMap.Add("VSTOP", KeyType.VerStop);
            m_KeyMap.Add("F2", KeyType.F2);
            m_KeyMap.Add("CLEAR", KeyType.OffsetClear);
            m_KeyMap.Add("SET", KeyType.OffsetSet);
            m_KeyMap.Add("ADJ", KeyType.Adjust);
            m_KeyMap.Add("H+", KeyType.Right);
            m_KeyMap.Add("V+", KeyType.Up);
            m_KeyMap.Add("F3", KeyType.F3);
            m_KeyMap.Add("SW", KeyType.SwitchLamps);
            m_KeyMap.Add("AIM", KeyType.Aiming);
            m_KeyMap.Add("STOP", KeyType.StopAll);
            m_KeyMap.Add("H0", KeyType.MoveToX);
            m_KeyMap.Add("V0", KeyType.MoveToY);
            m_KeyMap.Add("F4", KeyType.F4);
            m_KeyMap.Add("LOFF", KeyType.LampOff);
            m_KeyMap.Add("LON", KeyType.LampOn);
            m_KeyMap.Add("FKT1", KeyType.ShowFkt1);
            m_KeyMap.Add("FKT2", KeyType.ShowFkt2);
            m_KeyMap.Add("FKT3", KeyType.ShowFkt3);
            m_KeyMap.Add("FKT4", KeyType.ShowFkt4);
            m_KeyMap.Add("FKT5", KeyType.ShowFkt5);
            m_KeyMap.Add("FKT6", KeyType.ShowFkt6);
            m_KeyMap.Add("FKT7", KeyType.ShowFkt7);
            m_KeyMap.Add("FKT8", KeyType.ShowFkt8);
            m_KeyMap.Add("FKT9", KeyType.ShowFkt9);
            m_KeyMap.Add("FKT10", KeyType.ShowFkt10);
            m_KeyMap.Add("FKT11", KeyType.ShowFkt11);
            m_KeyMap.Add("FKT12", KeyType.ShowFkt12);
            m_KeyMap.Add("MOVE", KeyType.MoveFkt);
            m_KeyMap.Add("MOVEHV", KeyType.MoveHV);
            m_KeyMap.Add("OFFSET", KeyType.OffsetToggle);
            m_KeyMap.Add("MIRROR", KeyType.MirrorToggle);
            m_KeyMap.Add("LDH-", KeyType.Left);
            m_KeyMap.Add("LDH+", KeyType.Right);
            m_KeyMap.Add("LDV-", KeyType.Down);
            m_KeyMap.Add("LDV+", KeyType.Up);
            m_KeyMap.Add("HOME", KeyType.HorHome);
            m_KeyMap.Add("90-", KeyType.HorMinus90);
            m_KeyMap.Add("90+", KeyType.HorPlus90);
            m_KeyMap.Add("CCTINIT", KeyType.CCT_Init);
            m_KeyMap.Add("CCTX-", KeyType.CCT_Xminus);
            m_KeyMap.Add("CCTX+", KeyType.CCT_Xplus);
            m_KeyMap.Add("CCTY-", KeyType.CCT_Yminus);
            m_KeyMap.Add("CCTY+", KeyType.CCT_Yplus);
            m_KeyMap.Add("CCTZ-", KeyType.CCT_Zminus);
            m_KeyMap.Add("CCTZ+", KeyType.CCT_Zplus);
            m_KeyMap.Add("CCTZERO", KeyType.CCT_Zero);



            m_Adapter = adapter;
            // The handler is virtual and is subscribed before any derived constructor body runs.
            // Data arriving early reaches the override while derived fields are still unset.
            m_Adapter.OnDataReceived += m_Adapter_OnDataReceived;
            m_recvBuffer = new byte[BufferSize];
            m_recvLength = 0;

            m_ActiveScreen = ScreenType.NotSet;
            m_ScreenStack = new Stack<ScreenType>();
			
            // The stopwatch starts at construction, so it measures time since this unit was
            // created.
            m_Stopwatch = new System.Diagnostics.Stopwatch();
            m_Stopwatch.Start();
        }

        protected virtual void m_Adapter_OnDataReceived(byte[] rcvBuffer, uint rcvLength)
        {
        }

        /// <summary>
        /// With no subscribers the command is dropped. The parameter defaults to an empty string,
        /// not null.
        /// </summary>
        protected void ProcessCommand(KeyData keydata, string keyparams = "")
        {
            CommandReceived?.Invoke(keydata, keyparams);
        }


        /// <summary>
        /// Asking for the screen that is already active does nothing, so repeated calls do not grow
        /// the stack.
        /// </summary>
        public void _SetScreen(ScreenType screenType)
        {
            if (m_ActiveScreen == screenType)
            {
                return;
            }
            // The splash screen is switched off only when leaving the NotSet state.
            if (m_ActiveScreen == ScreenType.NotSet)
            {
                _ShowSplashscreen(false);
            }
			
            // The screen being left is pushed so that _ResetScreen can return to it.
            m_ScreenStack.Push(m_ActiveScreen);
            _ShowScreen(screenType);
        }

        /// <summary>
        /// With an empty stack this falls back to MainGonioFunctions instead of failing on Pop.
        /// </summary>
        public void _ResetScreen()
        {
            ScreenType screenType = ScreenType.MainGonioFunctions;

            // Restore from Stack if there is something on it
            if (0 < m_ScreenStack.Count)
            {
                screenType = m_ScreenStack.Pop();
            }
            _ShowScreen(screenType);
        }

        public virtual void _ShowSplashscreen(bool splashon)
        {
        }

        public virtual void _ShowSplashMessage(string text)
        {
        }

        public virtual void _ShowScreen(ScreenType screenType)
        {
        }


        public void _Reset()
        {
            _ShowSplashscreen(true);
        }


        /// <summary>
        /// The write always starts at offset 0, so bytesToSend must not exceed Buffer.Length.
        /// </summary>
        public int _Write(byte[] Buffer, int bytesToSend)
        {
            return m_Adapter._Write(Buffer, 0, bytesToSend);
        }

        public virtual void _ShowCurrentReading(TORDAVAN.General.ResultPoint resultPoint, int headNr, int headSpeed, int speedX, int speedY)
        {
        }

        public virtual void _ShowCurrentXYZPosition(float X, float Y, float Z)
        {
        }


        public virtual void _ShowTextline(int lineNumber, string textLine)
        {
        }

        public virtual void _ShowExecuteCommand(string textLine)
        {
        }

        public virtual void _ShowFunction(string functionName, float hpos, float vpos)
        {
        }

        public virtual void _ShowEditNumberStart()
        {
        }

        public virtual void _ShowAbsRelState(bool relative)
        {
        }

        public virtual void _ShowMirrorState(bool mirror)
        {
        }

        public int _SendText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                // The line ending is appended before encoding, so it is part of the length passed
                // to _Write.
                if (sendStringWithCR)
                {
                    text += "\r\n";
                }
                // ISO-8859-1 maps each character to exactly one byte, so GradZeichen 'ß' is sent
                // as a single byte and the byte count equals the character count. Characters
                // outside that range are replaced by the encoder's fallback character.
                byte[] s = System.Text.Encoding.GetEncoding("iso-8859-1").GetBytes(text);
                return _Write(s, s.Length);
            }
            else
            {
                // Null or empty text writes nothing, even when sendStringWithCR is set, so a bare
                // line ending is never sent.
                return 0;
            }
        }

        public virtual void _ShowStopMessage()
        {
        }

        /// <summary>
        /// Single-character codes are looked up only in m_CharMap and are case-sensitive, so "a"
        /// gives Start while "A" gives CCT_Xplus. Longer codes are upper-cased and looked up only
        /// in m_KeyMap, so "f1" and "F1" both give F1. No m_KeyMap entry is one character long, so
        /// none of them is hidden by this split. Null, empty or unmatched codes give Unknown.
        /// </summary>
        public KeyType _GetKey(string code)
        {
            if (string.IsNullOrEmpty(code)) return KeyType.Unknown;

            if (code.Length == 1)
            {
                char c = code[0];
                if (m_CharMap.ContainsKey(c))
                    return m_CharMap[c];
            }
            else
            {
                if (m_KeyMap.ContainsKey(code.ToUpper()))
                    return m_KeyMap[code.ToUpper()];
            }

            return KeyType.Unknown;
        }


        /// <summary>
        /// Several characters share a KeyType, such as 'b' and 'L' for Left. Dictionary does not
        /// guarantee enumeration order, so callers must not depend on which of them is returned.
        /// Keys without a character mapping, such as Exit, TimerRead and CloseThread, give null.
        /// </summary>
        public string _GetCode(KeyType key)
        {
            foreach (var pair in m_CharMap)
            {
                if (pair.Value.Equals(key))
                    return pair.Key.ToString();
            }
            return null;
        }

    }
}
