using System;
using System.Linq;
using System.Windows;

namespace ElneRa.Core.Models.SM2
{
    public class Reading
    {

        public Reading lref;
        public int flagsSetup; //uint;
        public int alarmOn;
        public int scanON;
        public int entryType;
        public int isFlawdetect;										//! Set if this reading has flaw detect
                                                                        //		 0 - standard, user action  converted to this
                                                                        //		 1 - flaw detect, detected condition - milestone
                                                                        //		 2 - flaw detect, changed by the operator - held
                                                                        //		 3 - flaw detect, marked as bad point - held
                                                                        //m_flaw detect display mode
        public int measureMode;
        public int displayMode;
        public int flagsFlawModes;
        public bool fromMiniMax;
        public int gCore;
        public int digitizer;
        public int materialType;
        public int useGraphcore;
        public bool graphCoreFit;
        public bool drawGraphCurve;
        public bool graphPosPolarity;
        public int graphMeasDisp;
        public int graphCoreTrigger;
        public int graphCoreCurve;
        public int flawFlags; //uint;
        public int schemaIndex;
        public bool refGainLock;
        public int trigDisplay;
        public int detectMode;
        public int analogOut;
        public int gateFlag;
        private int extraBytes3;
        public bool dacPosPolarity;
        public int dacMode;
        public int gateOneMode;
        public int gateOneAlrm;
        public int gateTwoMode;
        public int gateTwoAlrm;
        public int currProbeIndex;
        public double trigThickness;
        public double trigAngle;
        public double trigXoffset;
        public double trigDiameter;
        public int pixelHeight; //int
        public int refGain; //int
        public int numCorrectPts;
        public int pulserVolts;
        public int wasTCGain; //int
        private int extraBytes4;//2-unknown
        private int extraBytes5;
        public int damping;
        public int attenuationFactor; // long
        public int wasMaxPeak; //int polar; ==> m_wasMaxPeak
        public int unusedNow; //long ==> 
        public double indicationLevel;
        public int flawFrequency;
        private int extraBytes6;
        private int extraBytes7;
        private int extraBytes8;
        public double probeDelay;
        public double systemVelocity;
        public double b_StartDelay;
        public double b_DepthWidth;
        public int resultSetup;
        private int extraBytes9;
        private int extraBytes10;
        private int extraBytes11;
        public int dualPulse;
        public int channel;
        public bool useAgc;
        public double delay;
        public int gain; //int

        private int extraBytes12;
        private int extraBytes13;
        public double startTimeG1;
        public double widthTimeG1;
        public int holdOffG1; // int
        public int thresholdG1; //int -->byte
        public int agcTarget;
        public int agcMaxGain; // int
        public int numGates;
        private int extraBytes14;
        public double startTimeG2;
        public double widthTimeG2;
        public int holdOffG2; //int
        public int thresholdG2; //int
        private int extraBytes15;
        public double startTimeG3;
        public double widthTimeG3;
        public int holdOffG3; //int
        public int thresholdG3; //int
        private int extraBytes16;
        public int waveDataFlags;
        private int extraBytes17;//0
        public int waveMin;
        public int waveMax;
        public bool gotAnEchoG1;
        public bool gotAnEchoG2;
        public bool gotAnEchoG3;
        public int stabilityCnt; //long
        public long detectTimeG1;
        public long detectTimeG2;
        public long detectTimeG3;
        public long waveDataStart;
        public double zeroCrossG1;
        public double zeroCrossG2;
        public double zeroCrossG3;
        public long detectPeakMaxTimeG1;
        public long detectPeakMinTimeG1;
        public long detectPeakMaxTimeG2;
        public long detectPeakMinTimeG2;
        public long detectPeakMaxTimeG3;
        public long detectPeakMinTimeG3;
        public int detectPeakMaxValueG1; //int
        public int detectPeakMinValueG1; //int
        public int detectPeakMaxValueG2; //int
        public int detectPeakMinValueG2; //int
        public int detectPeakMaxValueG3;//int
        public int detectPeakMinValueG3;//int
        public int maxPeakHold;
        public int maxPeak;
        public long maxPeakX;
        public long[] adjustPX;
        public int[] adjustPY;
        public int[] minWaveData;
        public int[] maxWaveData;
        private int extraBytes18;
        private int extraBytes19;
        public bool isDeleted;
        public double TOF;					//! Time of Flight [seconds]
        public double temperature;			//! Temperature [0C]
        public double knownLoad;			//! Known Load [?]
        public double sysZeroOffset;		//! System Zero Offset - Time [s]
        public double V;						//! Velocity [X/s]
        public double Sf;					//! Sound Factor [X/s^2]
        public double Tc;					//! Temperature Correction [m/s/0C]
        public double Lf;					//! Load Factor [?]
        public double Lo;					//! Length at Zero Load [m]
        public double Lg;					//! length gage [m]
        public double A;						//! Area Under Load [m^2]
        public long saveDate;				//! Julian Date When Last Saved
        public long saveTime;
        public double dispZoom;				//! Zoom when reading was saved


        public string location;

        public bool isMoved;
        public int oldRow;

        public Reading()
        {
            // A reading built without file data counts as deleted, so GetValue returns an empty
            // string for it.
            isDeleted = true;
        }

        //Constructor (2) block from file 
        public Reading(BinaryFile bin, Group grid, int index)
        {
            // Integer division maps a flat index onto a grid row. For example, index 7 with 3
            // columns and startRow 2 gives 7/3 = 2, plus 2 = row 4.
            int rowsOffset = index / grid.numCols;
            rowsOffset = rowsOffset + grid.startRow;

            this.ReadThisReading(bin, rowsOffset);//read from file.. 
        }

        // Constructor - used when reading vaalues from file 
        public Reading(BinaryFile bin, int gridStartRow, int gridNumCols, int index)
        {
            // Same row mapping as the Group constructor. Index 7, 3 columns and start row 2 give
            // row 4.
            int rowsOffset = index / gridNumCols;
            rowsOffset = rowsOffset + gridStartRow;

            this.ReadThisReading(bin, rowsOffset);//read from file..
        }


        // read in one reading from disk 
        private void ReadThisReading(BinaryFile bin, int row)
        {

            // Cleared first so that the header checksum decides the state. A failed check sets it
            // back to true.
            this.isDeleted = false;

            // Fields must be read in exactly this order and width. Every extraBytes read holds a
            // place in the layout, and removing or reordering any read shifts all later fields of
            // this reading and of every reading after it.
            bin.clearCRC();

            //! Setup
            this.flagsSetup = bin.UintLE;
            // Example: flagsSetup 0x8A21 gives isFlawdetect 1, measureMode 1, displayMode 2,
            // scanON 1 and entryType 1.
            this.isFlawdetect = (this.flagsSetup >> 15) & 1;
            this.measureMode = (this.flagsSetup >> 11) & 7;
            this.displayMode = (this.flagsSetup >> 8) & 7;
            this.alarmOn = (this.flagsSetup >> 6) & 3;
            this.scanON = (this.flagsSetup >> 5) & 1;
            this.entryType = this.flagsSetup & 3;

            this.flagsFlawModes = bin.UintLE;
            this.fromMiniMax = ((this.flagsFlawModes >> 11) & 1) == 1;

            //! Graph Setup
            this.gCore = bin.UintLE;
            this.graphCoreTrigger = (this.gCore >> 12) & 15;
            this.graphCoreCurve = (this.gCore >> 8) & 15;
            this.useGraphcore = (this.gCore >> 6) & 3;
            this.graphCoreFit = ((this.gCore >> 5) & 1) == 1;
            this.drawGraphCurve = ((this.gCore >> 4) & 1) == 1;
            this.graphMeasDisp = (this.gCore >> 2) & 3;
            this.graphPosPolarity = ((this.gCore >> 1) & 1) == 1;

            this.digitizer = bin.Uchar;
            this.materialType = bin.Char;
            this.TOF = bin.FloatLE;
            this.temperature = bin.FloatLE;
            this.knownLoad = bin.FloatLE;
            this.sysZeroOffset = bin.FloatLE;
            // A zero offset whose magnitude is over 100 is treated as invalid and replaced by
            // zero. Smaller values, negative ones included, are kept.
            if (Math.Abs(this.sysZeroOffset) > 100.0)
            {
                this.sysZeroOffset = 0.0;
            }
            this.V = bin.FloatLE;
            this.Sf = bin.FloatLE;
            this.Tc = bin.FloatLE;
            this.Lf = bin.FloatLE;
            this.Lo = bin.FloatLE;
            this.Lg = bin.FloatLE;
            this.A = bin.FloatLE;
            this.saveDate = bin.UlongLE;
            this.saveTime = bin.UlongLE;

            // The header block ends here and is checked against its own checksum. The checksum is
            // then cleared so the second block, from flawFlags to the wave data, is verified on
            // its own.
            this.isDeleted = !bin.verifyCrcLE(this.location);
            bin.clearCRC();

            // The row this reading was loaded from. isMoved starts false for every reading read
            // from a file.
            this.oldRow = row;
            this.isMoved = false;

            this.flawFlags = bin.UintLE;
            uint[] flaw_mask = {
                0xC000,  //! Analog Out Selection								14 
	            0x00E0,  //! Select a gate flaw detection schema			5
	            0x0010,  //! Reference Gain Lock - Global Check or User Defined	4
	            0x000C,  //! Select Details - Display all pixels				2
	            0x0003   //! Select Details - Detection Mode ID					0
             };
            // Example: flawFlags 0x4035 gives analogOut 1, schemaIndex 1, refGainLock true,
            // trigDisplay 1 and detectMode 1. schemaIndex ranges 0..7 and the others 0..3.
            this.analogOut = ((int)(this.flawFlags & flaw_mask[0])) >> 14;
            this.schemaIndex = ((int)(this.flawFlags & flaw_mask[1])) >> 5;
            this.refGainLock = ((this.flawFlags & flaw_mask[2]) >> 4) == 1;
            this.trigDisplay = ((int)(this.flawFlags & flaw_mask[3])) >> 2;
            this.detectMode = (int)(this.flawFlags & flaw_mask[4]);

            this.gateFlag = bin.Uchar;

            int[] gate_mask = {
                0x80,//!HIT/MISS - Dac Positive Polarity *******
                0x40,//!HIT/MISS - Dac Mode
                0x20,//!HIT/MISS - Gate 1 Mode
                0x18,//!HIT/MISS - Gate 1 Alarm
                0x04,//!HIT/MISS - Gate 2 Mode
                0x03 //!HIT/MISS - Gate 2 Alarm
            };
            // Example: gateFlag 0xB5 gives dacPosPolarity true, dacMode 0, gateOneMode 1,
            // gateOneAlrm 2, gateTwoMode 1 and gateTwoAlrm 1.
            this.dacPosPolarity = ((this.gateFlag & gate_mask[0]) >> 7) == 1;
            this.dacMode = (this.gateFlag & gate_mask[1]) >> 6;
            this.gateOneMode = (this.gateFlag & gate_mask[2]) >> 5;
            this.gateOneAlrm = (this.gateFlag & gate_mask[3]) >> 3;
            this.gateTwoMode = (this.gateFlag & gate_mask[4]) >> 2;
            this.gateTwoAlrm = (this.gateFlag & gate_mask[5]);
            // reserved for other things on some readings
            this.extraBytes3 = bin.Uchar;

            //! Trigger Levels
            this.trigThickness = bin.FloatLE;
            this.trigAngle = bin.FloatLE;
            this.trigXoffset = bin.FloatLE;
            this.trigDiameter = bin.FloatLE;

            //! Cycle Repeatability
            this.pixelHeight = bin.IntLE;
            this.refGain = bin.IntLE;

            //! General
            this.numCorrectPts = bin.Uchar;
            this.currProbeIndex = bin.Char;
            this.pulserVolts = bin.Uchar;
            this.damping = bin.Uchar;
            this.wasMaxPeak = (int)bin.LongLE;
            this.unusedNow = (int)bin.LongLE;


            //! Other Information
            this.probeDelay = bin.FloatLE;
            this.systemVelocity = bin.FloatLE;

            // A mismatch is only logged to the console. Both values are kept and reading
            // continues.
            if (this.V != this.systemVelocity)
            {
                System.Console.WriteLine(
                    "ERROR: V != systemVelocity * 1000000.0");
                System.Console.WriteLine("ERROR:V = "
                    + this.V.ToString() + " systemVelocity = "
                    + this.systemVelocity.ToString());
            }
            this.b_StartDelay = bin.FloatLE;
            this.b_DepthWidth = bin.FloatLE;
            this.wasTCGain = //double...
                bin.IntLE;// FLOAT - We make this because there are readings with a float value.
            this.extraBytes4 = bin.Uchar;// ASCII - This byte is a 'mystery' because there is no
            this.extraBytes5 = bin.Uchar;// visual impact on the tool when it is changed
                                         //! New Attenuation and Indication Values
            this.attenuationFactor = (int)bin.LongLE;
            this.indicationLevel = bin.FloatLE;
            this.flawFrequency = bin.Uchar;
            this.extraBytes6 = bin.Uchar;
            this.extraBytes7 = bin.Uchar;
            this.extraBytes8 = bin.Uchar;
            this.adjustPX = new long[16]; //16 - CORE_SIZE
            this.adjustPY = new int[16]; //16 - CORE_SIZE

            this.minWaveData = new int[250];
            this.maxWaveData = new int[250];

            //! Correction Curve
            int i;
            // The correction curve is stored as all 16 X values first, then all 16 Y values, one
            // byte each.
            for (i = 0; i < /*CORE_SIZE*/16; i++)
            {
                this.adjustPX[i] = bin.LongLE;
            }
            for (i = 0; i < /*CORE_SIZE*/16; i++)
            {
                this.adjustPY[i] = bin.Uchar;
            }

            //! Measurement Settings
            this.resultSetup = bin.Uchar;
            int[] setup_pulse = {
                0x80,  //! Measurement Pulse   //7(1bit)  
	            0x60,  //! Measurement Receive //6(2bit)
	            0x10,  //! Measurement AGC - On or Off //5(1bit)
             };
            // channel takes two bits, so it ranges 0..3. dualPulse and useAgc are single bits.
            this.dualPulse = (this.resultSetup & setup_pulse[0]) >> 7;
            this.channel = (this.resultSetup & setup_pulse[1]) >> 5;
            this.useAgc = ((this.resultSetup & setup_pulse[2]) >> 4) == 1;

            this.extraBytes9 = bin.Uchar;
            this.extraBytes10 = bin.Uchar;
            this.extraBytes11 = bin.Uchar;

            this.dispZoom = bin.FloatLE; //! Zoom Measured With in the currProbe
            this.delay = bin.FloatLE;
            this.gain = //double...
                bin.IntLE;// FLOAT - We make this because there are readings with a float value.

            this.extraBytes12 = bin.Uchar;
            this.extraBytes13 = bin.Uchar;

            this.startTimeG1 = bin.FloatLE;
            this.widthTimeG1 = bin.FloatLE;
            this.holdOffG1 = //double...
                bin.IntLE;// FLOAT - We make this because there are readings with a float value.
            this.thresholdG1 = bin.Uchar;


            this.agcTarget = bin.Uchar;
            this.agcMaxGain = //double...
                bin.IntLE;// FLOAT - We make this because there are readings with a float value.
            this.numGates = bin.Uchar;

            this.extraBytes14 = bin.Uchar;

            this.startTimeG2 = bin.FloatLE;
            this.widthTimeG2 = bin.FloatLE;
            this.holdOffG2 = //double...
                bin.IntLE;// FLOAT - We make this because there are readings with a float value.
            this.thresholdG2 = bin.Uchar;

            this.extraBytes15 = bin.Uchar;

            this.startTimeG3 = bin.FloatLE;
            this.widthTimeG3 = bin.FloatLE;
            this.holdOffG3 = //double...
                bin.IntLE;// FLOAT - We make this because there are readings with a float value.
            this.thresholdG3 = bin.Uchar;

            this.extraBytes16 = bin.Uchar;//It procedes from startTimeG3 (1st extra byte)

            //! Wave Data Flags
            this.waveDataFlags = bin.Uchar;
            uint[] echo_flag = {
                0x80, //! G1 Detected an Echo
                0x40, //! G2 Detected an Echo
                0x20  //! G3 Detected an Echo
            };
            // Each gate's echo flag is one bit of waveDataFlags. For example, 0xA0 sets G1 and G3
            // but not G2.
            this.gotAnEchoG1 = (this.waveDataFlags & echo_flag[0]) >> 7 == 1;
            this.gotAnEchoG2 = (this.waveDataFlags & echo_flag[1]) >> 6 == 1;
            this.gotAnEchoG3 = (this.waveDataFlags & echo_flag[2]) >> 5 == 1;

            this.waveMin = bin.Uchar;
            this.waveMax = bin.Uchar;
            this.extraBytes17 = bin.Uchar;

            this.stabilityCnt = //ulong - int
                (int)bin.LongLE; //! Stability count unchanged

            //! Reading Gate Info
            this.detectTimeG1 = bin.LongLE;
            this.detectTimeG2 = bin.LongLE;
            this.detectTimeG3 = bin.LongLE;

            this.waveDataStart = //long
                bin.LongLE;//! A1Sn Time.  All our times are delta from this value.  Stop storing as negitive.
            this.zeroCrossG1 = bin.FloatLE;
            this.zeroCrossG2 = bin.FloatLE;
            this.zeroCrossG3 = bin.FloatLE;

            //! Storage for the FS1 - 3 peaks
            this.detectPeakMaxTimeG1 = bin.LongLE;
            this.detectPeakMinTimeG1 = bin.LongLE;
            this.detectPeakMaxTimeG2 = bin.LongLE;
            this.detectPeakMinTimeG2 = bin.LongLE;
            this.detectPeakMaxTimeG3 = bin.LongLE;
            this.detectPeakMinTimeG3 = bin.LongLE;

            this.detectPeakMaxValueG1 = bin.Uchar;
            this.detectPeakMinValueG1 = bin.Uchar;
            this.detectPeakMaxValueG2 = bin.Uchar;
            this.detectPeakMinValueG2 = bin.Uchar;
            this.detectPeakMaxValueG3 = bin.Uchar;
            this.detectPeakMinValueG3 = bin.Uchar;

            //! As Measured Attenuation
            this.maxPeakHold = (int)bin.LongLE;
            this.maxPeak = (int)bin.LongLE;
            this.maxPeakX = bin.LongLE;
            this.extraBytes18 = bin.Uchar;
            this.extraBytes19 = bin.Uchar;

            // The 250 minimum samples come first, followed by the 250 maximum samples.
            for (i = 0; i < /*250*/250; i++)
            {
                this.minWaveData[i] = bin.Uchar;

            }
            for (i = 0; i < /*250*/250; i++)
            {
                this.maxWaveData[i] = bin.Uchar;
            }

            // A failed header check already marks the reading deleted, so the second block's
            // checksum is not verified. The stored value is still read so that the stream ends at
            // the same position on both paths and the next reading starts aligned.
            if (this.isDeleted)
            {
                int dummy = bin.UintLE;
            }
            else this.isDeleted = !bin.verifyCrcLE(this.location);

            bin.clearCRC();
        }


        //! Convert a state of the reading into a string form
        virtual public string GetValue(int quantity)
        {
            string returnString;
            if (isDeleted)
            {
                returnString = "";
            }
            else if (TOF == Group.ObstructionTof)
            {
                returnString = "OBST"; // OBSTRUCTION
            }
            else if (lref == null)
            {
                if (quantity == 0)
                {
                    returnString = MiniMath.FormatTime(MiniMath.GetTime(lref, this));
                }
                else
                {
                    returnString = MiniMath.FormatLength(MiniMath.GetLength(lref, this));
                }
            }
            else
            {

                // Quantity codes are 0 time, 1 length, 2 load, 3 stress and 4 strain. Any other
                // code returns the text ERROR_ERROR.
                switch (quantity)
                {
                    case 0:
                        returnString = MiniMath.FormatTime(MiniMath.GetTime(lref, this));
                        break;
                    case 1:
                        returnString = MiniMath.FormatLength(MiniMath.GetLength(lref, this));
                        break;
                    case 2:
                        returnString = MiniMath.FormatLoad(MiniMath.GetLoad(lref, this));
                        break;
                    case 3:
                        returnString = MiniMath.FormatStress(MiniMath.GetStress(lref, this));
                        break;
                    case 4:
                        returnString = MiniMath.FormatStrain(MiniMath.GetStrain(lref, this));
                        break;
                    default:
                        returnString = "ERROR_ERROR";
                        break;

                }
            }
            return returnString;
        }

        //! Return the polarity of the reading.  Neg or Pos
        public string PolarityType()
        {
            // A gate 1 threshold of 127 or less is reported as positive polarity, and anything
            // above 127 as negative.
            return thresholdG1 <= 127 ? "POS" : "NEG";
        }
        
    }


}//of namespace
