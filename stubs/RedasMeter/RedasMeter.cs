// Stand-in for the maker's radio library (the RF dongle on a COM port) and the water meters it
// reaches. Not the real library: it lets OBNEFEN run where neither the dongle nor meters exist.
// The meters that answer are listed in meters.txt beside the program, one a line: the address as
// eight hex digits and the signal level. What is written to a meter lasts while the program runs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace Redas.All.ClassLibrary.Comunication
{
    public class RedasMeter
    {
        public enum eCommand
        {
            READ,
            STATUS,
            RESET,
            MOD,
            SET_TIME,
            MEASURE,
            CDMA_OPEN,
            WRITE
        }

        public struct STR_DEVICE
        {
            public int typ;
            public bool no_close;
            public bool no_open;
        }

        public struct STR_ADR
        {
            public byte[] Data;
        }

        public struct STR_PROVED
        {
            public bool proved;
            public uint param;
        }

        public struct STR_PARAM
        {
            public string adresa;
            public eCommand command;
            public string heslo;
            public string param1;
            public string param2;
            public bool sopen;
            public STR_DEVICE str_device;
            public STR_ADR str_adr;
            public STR_PROVED str_wkpcfg;
            public STR_PROVED str_timeout;
            public STR_PROVED str_wakeup;
        }

        public struct STR_RESULT
        {
            public bool result;
            public eCommand command;
            public string ResultData;
            public STR_DEVICE str_device;
            public int intLastResultError;
            public int intLastResultReturn;
        }

        public delegate void StringDelegat(string data);
        public delegate void ResultDelegat(STR_RESULT data);

        public event StringDelegat MessageEvent;
        public event ResultDelegat ResultEvent;

        // The meters' memory and the level that the dongle heard last, shared by every instance.
        private static Dictionary<string, Dictionary<string, string>> meters;
        private static string last_rssi = "";
        private static readonly object zamek = new object();

        private int generation = 0;

        private static Dictionary<string, string> Meter(string adresa)
        {
            lock (zamek)
            {
                if (meters == null)
                {
                    meters = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
                    string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "meters.txt");
                    foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
                    {
                        string[] items = line.Split(new char[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                        if (items.Length < 2 || items[0].StartsWith("#")) continue;
                        meters[items[0]] = new Dictionary<string, string> { { "RSSI", items[1] } };
                    }
                }
                Dictionary<string, string> meter;
                return meters.TryGetValue(adresa ?? "", out meter) ? meter : null;
            }
        }

        /// <summary>
        /// Starts the exchange on a worker thread and returns at once; false for an empty port.
        /// </summary>
        public bool StartRF(string port, STR_PARAM param)
        {
            if (string.IsNullOrEmpty(port)) return false;
            int gen = Interlocked.Increment(ref generation);
            Thread worker = new Thread(() => Exchange(gen, port, param));
            worker.IsBackground = true;
            worker.Start();
            return true;
        }

        /// <summary>
        /// Ends the exchange without waiting for the worker.
        /// </summary>
        public void StopApp()
        {
            Interlocked.Increment(ref generation);
        }

        private bool Running(int gen)
        {
            return gen == Volatile.Read(ref generation);
        }

        private void Message(int gen, string text)
        {
            StringDelegat handler = MessageEvent;
            if (handler != null && Running(gen)) handler(text);
        }

        private void Exchange(int gen, string port, STR_PARAM param)
        {
            STR_RESULT result = new STR_RESULT { command = param.command, str_device = param.str_device, ResultData = "" };
            Message(gen, port + ": " + param.command + " " + param.adresa + " " + param.param1 + " " + param.param2);
            if (param.str_wkpcfg.proved) Message(gen, port + ": power " + param.str_wkpcfg.param + " mW");
            if (param.str_wakeup.proved) Message(gen, port + ": wake-up " + param.str_wakeup.param + " ms");
            Dictionary<string, string> meter = Meter(param.adresa);
            if (string.IsNullOrEmpty(param.adresa))
            {
                // Commands to the dongle itself.
                lock (zamek)
                {
                    if (param.command == eCommand.RESET) last_rssi = "";
                    if (param.command == eCommand.STATUS && last_rssi.Length > 0) result.ResultData = "LAST_RSSI=" + last_rssi;
                }
                result.result = true;
            }
            else if (meter == null)
            {
                // No answer: wait out the timeout, a little at a time so that StopApp ends it.
                uint timeout = param.str_timeout.proved ? param.str_timeout.param : 2000;
                for (int t = 0; t < timeout && Running(gen); t += 50) Thread.Sleep(50);
                Message(gen, port + ": " + param.adresa + " does not answer");
                result.intLastResultError = 1;
            }
            else
            {
                lock (zamek)
                {
                    switch (param.command)
                    {
                        case eCommand.SET_TIME: meter["TIME"] = param.param1; break;
                        case eCommand.MOD: meter["MOD"] = param.param1; break;
                        case eCommand.WRITE: meter[param.param1] = param.param2; break;
                        case eCommand.READ:
                            last_rssi = meter["RSSI"];
                            StringBuilder data = new StringBuilder("ADDRESS=" + param.adresa.ToUpper() + "\r\n");
                            foreach (KeyValuePair<string, string> item in meter)
                                if (item.Key != "RSSI") data.Append(item.Key + "=" + item.Value + "\r\n");
                            result.ResultData = data.ToString();
                            break;
                    }
                }
                result.result = true;
            }
            Message(gen, port + ": " + param.command + (result.result ? " OK" : " ERROR"));
            ResultDelegat handler = ResultEvent;
            if (handler != null && Running(gen)) handler(result);
        }
    }
}
