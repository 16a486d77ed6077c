using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace IPSteckerLib
{
    public class Ipstecker
    {
        #region Instance-Variables

        protected TcpClient tcpClientC;

        #endregion

        #region Constructors

        /// <summary>
        /// Erstellt ein neues Objekt vom Typ Ipstecker
        /// </summary>
        /// <param name="host">IP-Adresse des IP-Steckers</param>
        public Ipstecker(string host, string password)
        {
            this.Host = host;
            this.Password = password;
        }

        public Ipstecker(string host, string username, string password, int port)
            : this(host, password)
        {
            this.Port = port;
        }
        #endregion

        #region Connection

        protected void Connect()
        {
            // Drops an earlier connection before a new session starts, since every call logs in
            // from the beginning.
            this.Close();
            tcpClientC = new TcpClient(this.Host, this.Port);
        }

        protected void Close()
        {
            if (tcpClientC != null)
            {
                tcpClientC.Close();
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// Gibt an ob ein Steckdose vom Typ on ist (Stromversorgung besteht)
        /// </summary>
        public enum State
		{
			ON,
			OFF
		}


        /// <summary>
        /// Schalte eine Steckdose des Ipsteckers
        /// </summary>
        /// <param name="plugNumber">Eine Zahl zwischen 1 und 6 zur Identifizierung der Steckdose</param>
        /// <param name="state">Gibt an ob die Steckdose eingeschaltet (State.ON) oder ausgeschaltet (State.OFF) werden soll</param>
        public void PlugSwitchTo(int plugNumber, State state)
        {
            this.Connect();

            if (tcpClientC.Connected)
            {
                //ersten Willkomenstext lesen
                this.ReadSocket();

                //Passwort senden
                this.WriteSocket(this.Password);

                //Antwort bzw. Menue lesen
                this.ReadSocket();

                //Menuepunkt Steckdose schalten senden
                this.WriteSocket("switch");

                //Antwort bzw. Zahlen 1-6 mit on/off lesen -> Text lesen
                this.ReadSocket();

                //Commando: Plugnummer+on/off zur Steckdose senden
                String cmd = plugNumber.ToString() + (state == State.ON ? "on" : "off");

                //senden
                this.WriteSocket(cmd);

                //Antwort bzw. Steckdosenstatus lesen
                this.ReadSocket();

                //Verbindung beenden
                this.Close();
            }
        }

        /// <summary>
        /// Liest IP-Stecker aus und gibt Dictionary zurück (Key=Steckdosennummer, Value=Status-Enum)
        /// </summary>
        /// <returns>Steckdoseninformation</returns>
        public Dictionary<int, State> GetState()
        {
            Dictionary<int, State> state = new Dictionary<int, State>();
            this.Connect();
            
            // Without a connection the empty dictionary is returned.
            if (tcpClientC.Connected)
            {
                // Same login and menu sequence as in PlugSwitchTo, followed by "getstate" instead
                // of a switch command.
                this.ReadSocket();
                this.WriteSocket(this.Password);
                this.ReadSocket();
                this.WriteSocket("switch");
                this.ReadSocket();
                this.WriteSocket("getstate");

                string text = this.ReadSocket();
                // The reply is already held in text, so the connection can be closed before
                // parsing.
                this.Close();
                
                // Matches one digit, whitespace, a dash and On or Off in any case, so only plug
                // numbers 0 to 9 are recognized.
                Regex r = new Regex("(\\d)\\s+-\\s+(On|Off)",RegexOptions.IgnoreCase);

                for (Match m = r.Match(text); m.Success; m = m.NextMatch())
			    {
                    int plug = Convert.ToInt32(m.Groups[1].Value);
                    // ToUpper turns "On" or "off" into the enum names ON or OFF; anything else
                    // would not reach here because of the regex.
                    State mystate = (State)Enum.Parse(typeof(State), m.Groups[2].Value.ToUpper());
                    // Add throws if the same plug number appears twice in the reply.
                    state.Add(plug, mystate);
			    }

            }
            return state;
        }

        /// <summary>
        /// Sendet einen String ueber das aktive TCP-Socket
        /// </summary>
        /// <param name="message">Zu sendender String</param>
        protected void WriteSocket(String message)
        {
            NetworkStream tcpClientStream = tcpClientC.GetStream();

            // Every message ends with "\n\r" so the strip treats it as a completed input line.
            Byte[] bmessage = Encoding.UTF8.GetBytes(message + "\n\r");

            tcpClientStream.Write(bmessage, 0, bmessage.Length);
            tcpClientStream.Flush();
        }

        /// <summary>
        /// Liest einen String vom aktiven TCP-Socket
        /// </summary>
        /// <returns>String mit der "übertragenen" Nachricht</returns>
        protected String ReadSocket()
        {

            String rString;

            NetworkStream tcpClientStream = tcpClientC.GetStream();

            Byte[] bMessage = new Byte[this.tcpClientC.ReceiveBufferSize];

            // Each call consumes one reply from the strip, so reads and writes must alternate in
            // the order of the dialog. A reply may come in several TCP segments, so reading goes on
            // until the strip sends nothing more for 100 ms or closes the connection.
            int count = 0;
            do
            {
                int read = tcpClientStream.Read(bMessage, count, bMessage.Length - count);
                if (read == 0)
                {
                    break;
                }
                count += read;
            }
            while (count < bMessage.Length && this.tcpClientC.Client.Poll(100000, SelectMode.SelectRead));

            // The buffer has ReceiveBufferSize bytes, but only the received part is filled; the
            // rest stays zero and becomes NUL characters.
            rString = Encoding.ASCII.GetString(bMessage);

            // Removing the NULs leaves only the received text, e.g. 5 bytes read into 8192 gives a
            // 5-character string.
            return Regex.Replace(rString, "\\0", "");
        }

        #endregion

        /// <summary>
        /// Speichert die Host-Information
        /// </summary>
        public string Host
        {
            get;
            protected set;
        }

        /// <summary>
        /// Speichert die Port-Information
        /// </summary>
        public int Port
        {
            get;
            // 23 is used whenever the two-argument constructor is called.
            protected set;
        }= 23;

        /// <summary>
        /// Speichert die Passwort-Information
        /// </summary>
        public string Password
        {
            get;
            set;
        }
    }
}
