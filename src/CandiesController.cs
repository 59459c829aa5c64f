using CMS_CORE_Library;
using Microsoft.Win32;
using Step.Model;
using System;
using System.IO;
using System.Linq;

namespace Step.Utils
{
    /// <summary>
    /// Static helpers that decode service passwords, store packed license values in the registry
    /// and decide expiry. Day values are stored as offsets from BASE_TIME and turned back into
    /// dates by adding BASE_TIME.
    /// </summary>
    public static class CandiesController
    {
        #region CostantsAndVariables
        //Constanst of Incomprehensible algoritm for id coding/decoding
        private const string BASE36 = "4K6IJZL1M27PQRSNOVWXTU80FGH39ABCDEY5";
        private const string BASE10 = "0431786295";

        //Constants for Registry PC License
        private const string KEY_NAME = @"HKEY_LOCAL_MACHINE\SOFTWARE\CMS\ACTIVE";
        private const string KEY_VALUE_NAME = "cil";

        //Base day from wich compute the days
        private const int BASE_TIME = 730119;//01/01/2000
        #endregion

        #region LincensePasswordDecode
        /// <summary>
        /// Decodes a base-36 password into a decimal digit string whose last digit must equal the
        /// last digit of the sum of all the others. For example, in "1234561" the digits 1 to 6 sum
        /// to 21, so the last digit must be 1. On any parse failure it returns false, and the outs
        /// may already hold partial values.
        /// </summary>
        public static bool LincensePasswordDecode(string Password, out string Matricola, out int MatricolaNumerica, out int Command, out long Parameter)
        {
            var checksum = 0;
            Matricola = "";
            MatricolaNumerica = 0;
            Command = 0;
            Parameter = 0;
            try
            {
                //Decodifica della password (12 caratteri)
                string strPsw = AlgoritmoService_Back(Password).ToString();
                // The loop stops one digit short so the check digit is left out of its own sum.
                for (int i = 0; i <= (strPsw.Length - 1 - 1); i++) checksum += (int)Char.GetNumericValue(strPsw[i]);  // converto il char in numero e lo sommo

                //Verifica checksum
                if (strPsw.Last() != checksum.ToString().Last()) return false;

                // Up to 13 digits: digit 0 is the command, digits 2 to 5 are the serial and the
                // parameter runs from index 6. Longer strings carry an 11-digit serial from index
                // 1 and the parameter from index 12.
                var paramenterStartIndex = 6;
                if (strPsw.Count() > 13)
                { //> 13 se si riferisce a un account bloccttato
                    string subStr = strPsw.Substring(1, 11);
                    MatricolaNumerica = int.Parse(subStr);
                    Matricola = SupportFunctions.ConvertIntToAsciiString(MatricolaNumerica);
                    paramenterStartIndex = 12;
                }
                else
                {
                    Matricola = strPsw.Substring(2, 4);
                    MatricolaNumerica = int.Parse(Matricola);
                }
                Command = short.Parse(strPsw.Substring(0, 1));  // 1° cifra: comando
                // The length leaves out the final check digit, so it never becomes part of the
                // parameter.
                Parameter = long.Parse(strPsw.Substring(paramenterStartIndex, strPsw.Length - paramenterStartIndex - 1));
                return (true);
            }
            catch (Exception)
            {
                return (false);
            }
        }
        #endregion

        #region GetPCLincense
        /// <summary>
        /// A missing registry value reads back as "0", which GetDataFromLincense rejects. A
        /// non-numeric stored value throws from long.Parse.
        /// </summary>
        public static bool GetPCLincense(bool containsLetters, out long EndLincence, out int Matricola, out long Parameter)
        {
            string Licenza = string.Empty;
            long lPCLic = 0;
            Matricola = 0;
            Parameter = 0;
            EndLincence = 0;

            Licenza_Registry_RW(false, ref Licenza);
            lPCLic = long.Parse(Licenza);
            return GetDataFromLincense(lPCLic, containsLetters, out EndLincence, out Matricola, out Parameter);
        }
        #endregion

        #region SetPCLincense
        public static void SetPCLincense(int Matricola, long Parameter)
        {
            string Licenza = SetLincenseFromData(Matricola, Parameter);
            Licenza_Registry_RW(true, ref Licenza);
        }
        #endregion

        #region SetLincenseFromData
        /// <summary>
        /// Puts the serial in bits 16 and up and the day offset from BASE_TIME in the low bits,
        /// then writes every decimal digit through BASE10. For example, serial 5 and parameter
        /// BASE_TIME+100 give (5&lt;&lt;16)+100 = 327780.
        /// </summary>
        public static string SetLincenseFromData(int Matricola, long Parameter)
        {
            //calcolo licenza media unificata
            long _lPCL_E;
            int tempPar;
            // A parameter at or below BASE_TIME is stored as offset 0.
            if(Parameter > BASE_TIME) tempPar = (int)(Parameter - BASE_TIME);
            else if(Parameter > int.MaxValue) tempPar = int.MaxValue;
            else tempPar = 0;
            _lPCL_E = (((long)Matricola) << 16) + tempPar;
            return AlgoritmoLicence(_lPCL_E);
        }
        #endregion

        #region GetDataFromLincense
        public static bool GetDataFromLincense(long RawLincence, bool containsLetters, out long EndLincence, out int Matricola, out long Parameter)
        {
            Matricola = 0;
            Parameter = 0;
            EndLincence = 0;

            // Zero is the registry default and means no license is stored.
            if (RawLincence == 0) return false;
            EndLincence = AlgoritmoLicence_Back(RawLincence.ToString());
            // Only the low 16 bits come back, so a day offset above 65535 does not survive a write
            // and read.
            Parameter = (EndLincence & 0xffff);
            if (containsLetters) Matricola = (int)((EndLincence >> 16) & 0xffffffff);  //parte centrale sono i 4 caratteri/15 cifre di matricola origine
            else Matricola = (int)((EndLincence >> 16) & 0xffff);  //parte centrale sono i 4 caratteri di matricola origine
            
            // A serial of zero counts as no valid license.
            if (Matricola > 0) return true;
            return false;
        }
        #endregion

        #region ElaborateLincense
        /// <summary>
        /// Reconciles the PC and NC licenses. When both are valid the smaller day offset wins, and
        /// a rewrite is asked for only if they differ. When only one is valid, that one is used.
        /// </summary>
        public static void ElaborateLincense(bool bPC_VALID, bool bNC_VALID, long PCParam, long NCParam, long PcPLic, long NCLic, out DateTime newDate, out bool toRewrite)
        {
            long _tempPar = 0;

            if (bNC_VALID & bPC_VALID)
            {
                if(PCParam == NCParam)
                {
                    _tempPar = PCParam + BASE_TIME;
                    toRewrite = false;
                }
                else if(PCParam < NCParam)
                {
                    _tempPar = PCParam + BASE_TIME;
                    toRewrite = true;
                }
                else // PCParam > NCParam
                {
                    _tempPar = NCParam + BASE_TIME;
                    toRewrite = true;
                }
            }
            else if(bNC_VALID)
            {
                _tempPar = NCParam + BASE_TIME;
                toRewrite = true;
            }
            else if (bPC_VALID)
            {
                _tempPar = PCParam + BASE_TIME;
                toRewrite = true;
            }
            else
            { //Nessuna delle due è valida
                // With no valid license, no stored license at all gives the BASE_TIME date. A PC
                // license without an NC license also gives it if the dummy file exists. Otherwise
                // the date falls to DateTime.MinValue.
                if (PcPLic == 0 && NCLic == 0)
                { //neanche licenza
                    _tempPar = BASE_TIME;
                    toRewrite = true;
                }
                else
                {
                    if(NCLic == 0 && File.Exists(Constants.CANDY_DUMMYFILE_PATH)) //Faccio un controllo di consistenza della licenza
                    {
                        _tempPar = BASE_TIME;
                        toRewrite = true;
                    }
                    else
                    {
                        _tempPar = 0;
                        toRewrite = true;
                    }
                }
            }
            // Turns a day count from year 1 into a date, so BASE_TIME+30 gives 30 days after the
            // BASE_TIME date.
            newDate = new DateTime(_tempPar * TimeSpan.TicksPerDay);
        }
        #endregion

        #region IsTimeToMangeCandies
        /// <summary>
        /// Zero means no delay has been drawn for today yet. It is reset before MorningTime, so
        /// each day draws a new one.
        /// </summary>
        private static int randomTime = 0;

        //Random delay funzion for Morning candies executions
        private static TimeSpan MorningTime = new TimeSpan(06, 15, 00);
        private static DateTime StartTimePlusDelay = DateTime.Now;
        public static bool IsTimeToMangeCandies()
        {
            //Controllo l'orario minimo impostato per l'esecuzione del task
            if (DateTime.Now.TimeOfDay < MorningTime)
            {
                randomTime = 0;
                return false;
            }

            // Ho raggiunto l'orario minimo -> genero un numero da aggiungere all'orario minimo per distribuire il carico su più task, reset numero al cambio orario
            if (randomTime == 0)
            {
                Random random = new Random();
                // Next(230) yields 0 to 229, so the delay is 10 to 239 minutes.
                randomTime = random.Next(230) + 10;  //Aggiungo al tempo di esecuzione un intervallo di minuti random compreso fra 10 minuti e le 4 ore successive

                //Aggiungo il valore casuale di minuti all'orario minimo, per ottenere un orario di start random per il processo
                StartTimePlusDelay = DateTime.Now;
                StartTimePlusDelay = StartTimePlusDelay.Add(new TimeSpan(0, randomTime, 0));
            }

            //Se sono passato dal time di start con il numero random di minuti aggiunto, posso iniziare l'esecuzione dei task
            if (DateTime.Now > StartTimePlusDelay) return true;
            else return false;
        }
        #endregion

        #region ElaborateExpiredBit
        /// <summary>
        /// Returns true only when the stored expired flag has to change, and NewExpiredBit then
        /// holds the value to write. The dummy file's write time only ever moves forward, so a
        /// clock set back leaves it ahead of the license date.
        /// </summary>
        public static bool ElaborateExpiredBit(DateTime date, bool NcExpiredBit, out bool NewExpiredBit)
        {
            NewExpiredBit = false;
            //Configuro un file informatico dal quale leggere la data odierna, cosi facendo imposto l'orario della data di sistema al valore del file dummy
            if (File.Exists(Constants.CANDY_DUMMYFILE_PATH))
            {
                if(File.GetLastWriteTime(Constants.CANDY_DUMMYFILE_PATH) < DateTime.Now)
                {
                    File.SetLastWriteTime(Constants.CANDY_DUMMYFILE_PATH, DateTime.Now);
                }
            }
            else File.Create(Constants.CANDY_DUMMYFILE_PATH).Dispose();

            DateTime filedate = File.GetLastWriteTime(Constants.CANDY_DUMMYFILE_PATH);
            
            // Exactly BASE_TIME days is the unlimited value. It never expires and can only clear
            // an expired flag.
            if (date.Ticks / TimeSpan.TicksPerDay == BASE_TIME)
            {//unlimited used which nc conteins key 99999
                if (NcExpiredBit)
                {
                    NewExpiredBit = false; //no longer scaduto
                    return true;
                }
            }
            else
            {
                DateTime lastWriteTime_Plus_1Week = DateTime.Now + new TimeSpan(7 * TimeSpan.TicksPerDay); // 7 giorni dovrebbero essere sufficienti anche in caso di distransamento zombie
                //Verifico se la licenza è scaduta
                if (date < DateTime.Now || date < filedate || lastWriteTime_Plus_1Week < filedate)
                {
                    if (!NcExpiredBit)
                    { //Se non era segnato come scaduto aggiono il bit a scaduto
                        NewExpiredBit = true;
                        return true;
                    }
                }
                else
                {
                    if (NcExpiredBit)//se era marcato come scaduto lo rendo valido
                    {
                        NewExpiredBit = false; //no longer scaduto
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region HeadsPasswordCheck
        /// <summary>
        /// Rebuilds today's head password from the current date, the serial and the head number,
        /// then compares it exactly. A password is therefore valid only on the day it was
        /// generated. The result is false when Matricola is 0 or less or Testa is negative.
        /// </summary>
        public static bool HeadsPasswordCheck(string Password, int Matricola, int Testa)
        {
            string[] letters = new string[19];
            letters[0] = "Q"; letters[1] = "W"; letters[2] = "E"; letters[3] = "R"; letters[4] = "Z"; letters[5] = "Y"; letters[6] = "U"; letters[7] = "I";
            letters[8] = "P"; letters[9] = "A"; letters[10] = "S"; letters[11] = "D"; letters[12] = "F"; letters[13] = "G"; letters[14] = "X"; letters[15] = "J";
            letters[16] = "K"; letters[17] = "L"; letters[18] = "M";
            string sDay = DateTime.Now.Day.ToString();
            string sMonth = DateTime.Now.Month.ToString();
            string sYear = DateTime.Now.ToString("yy");
            if (Matricola > 0 & Testa >= 0)
            {
                long NumGiorno = 11 + Convert.ToInt32(sDay) * 3;
                long NumMese = 12 + Convert.ToInt32(sMonth) * 7;
                long NumAnno = 31 + Convert.ToInt32(sYear);
                long NumData = 111 + NumGiorno * NumMese * NumAnno;
                long NumCMM = Matricola + 121211;
                long NumCST = 131 + Testa * 17;
                long NumFinale = NumCMM + NumCST;
                long NumPass = (NumData + NumFinale) * 13;
                string sNumPass = String.Format(NumPass.ToString(),
                "{0:0000000}");
                // Mid is 1-based. Each letter is picked by the sum of two digits (0 to 18), which
                // is why letters has exactly 19 entries.
                string sPassword = letters[Convert.ToInt32(Mid(sNumPass, 1, 1)) + Convert.ToInt32(Mid(sNumPass, 7, 1))] + Mid(sNumPass, 1, 3) + letters[Convert.ToInt32(Mid(sNumPass, 6, 1)) + Convert.ToInt32(Mid(sNumPass, 5, 1))] + Mid(sNumPass, 4, 3) + letters[Convert.ToInt32(Mid(sNumPass, 4, 1)) + Convert.ToInt32(Mid(sNumPass, 3, 1))] + Mid(sNumPass, 7, sNumPass.Length - 6);

                if (Password == sPassword) return true;
                else return false;
            }
            else return false;
        }

        #endregion

        #region EncodeDecodeAlgoritms
        //Decodifico l'id dell'utente con il medesimo algoritmo utilizzato anche dai pezzi sopra.
        //Ma prima elimiino il tutto ciò che non è necessario e lo trasformo in stringa, convertendo il valore dato in uscita dall'algoritmo.
        //Il numero di 7 cifre rappresenta la forzatura degli 0 che l'algoritmo non ha forzato.

        private static long AlgoritmoService_Back(string val)
        {
            // Each character is a base-36 digit whose value is its position in BASE36. Characters
            // not found still shift the total by 36 but add nothing. The caller reads the result
            // as decimal text, so leading zeros are lost.
            long AlgoritmoService_Back = 0;
            val = val.ToUpper();
            while (val.Length > 0)
            {
                AlgoritmoService_Back = AlgoritmoService_Back * 36;
                var i = BASE36.IndexOf(Left(val, 1));
                if (i >= 0) AlgoritmoService_Back = AlgoritmoService_Back + i;
                val = Mid(val, 2);
            }

            return AlgoritmoService_Back;
        }

        /// <summary>
        /// The inverse of AlgoritmoLicence: each character's position in BASE10 is its decimal
        /// digit.
        /// </summary>
        private static long AlgoritmoLicence_Back(string val)
        {
            long AlgoritmoLicence_Back = 0;
            val = val.ToUpper();
            while (val.Length > 0)
            {
                AlgoritmoLicence_Back = AlgoritmoLicence_Back * 10;
                var i = BASE10.IndexOf(Left(val, 1));
                if (i >= 0) AlgoritmoLicence_Back = AlgoritmoLicence_Back + i;
                val = Mid(val, 2);
            }
            return AlgoritmoLicence_Back;
        }

        /// <summary>
        /// The recursion emits the higher digits first, then maps the units digit through BASE10.
        /// The +1 is needed because Mid is 1-based.
        /// </summary>
        private static string AlgoritmoLicence(long lVal)
        {
            string result = "";
            while (lVal >= 10)
            {
                result = result + AlgoritmoLicence(lVal / 10);
                lVal = lVal - 10 * (lVal / 10);
            }
            result = result + Mid(BASE10, (int)(lVal + 1), 1);

            return result;
        }
        #endregion

        #region StringFunctions
        /// <summary>
        /// Null or empty input is returned unchanged, and a size beyond the length is clamped.
        /// </summary>
        private static string Left(string v,int size)
        {
            if (string.IsNullOrEmpty(v))
                return v;
            size = size >= v.Length ? v.Length : size;
            var ret = v.Substring(0, size);
            return ret;
        }

        /// <summary>
        /// The start index is 1-based. A start past the end gives "".
        /// </summary>
        private static string Mid(string v,int i)
        {
            if (string.IsNullOrEmpty(v))
                return v;
            i--;
            if (i >= v.Length) return "";
            return v.Substring(i);
        }

        /// <summary>
        /// A length running past the end returns the rest of the string.
        /// </summary>
        private static string Mid(string v,int i,int l)
        {
            v = Mid(v, i);
            if (l <= v.Length) v = v.Substring(0, l);
            return v;
        }
        #endregion

        #region Licenza_Registry_RW
        /// <summary>
        /// Always reads the value back after a write, so Licenza ends up holding what the registry
        /// stores. A missing key or value yields "0".
        /// </summary>
        private static void Licenza_Registry_RW(bool bWrite, ref string Licenza)
        {
            if (bWrite) Registry.SetValue(KEY_NAME, KEY_VALUE_NAME, Licenza, RegistryValueKind.String);

            var key = Registry.GetValue(KEY_NAME, KEY_VALUE_NAME, 0);
            if (key == null) key = 0;
            Licenza = key.ToString();
        }
        #endregion
    }
}
