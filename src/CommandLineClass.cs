/*
 * Parses the process arguments into static options that the rest of the program reads after
 * startup. Parse splits each argument at its first colon into a name and a value, matches the name
 * case-insensitively and stores recognised values. An invalid value for /type or /userN leaves
 * whatever an earlier argument or the reset stored. The getters only expose what the last Parse
 * call stored.
 */
using System;

namespace DradaRel
{
    /// <summary>
    /// Start options: /type:ivk|plc, /config:FILE, /write, /run, /top, /userN:oper|nal|pov with
    /// /passwordN:NUMBER for N 1 to 3, and /broadcast:ADDRESS for controller discovery. Names are
    /// read in any case; anything else is ignored.
    /// </summary>
    public static class CommandLineClass
    {
        private static string type = "";
        private static string configuration = "";
        private static bool writeConfig = false;
        private static bool run = false;
        private static bool top = false;
        private static string broadcast = "";
        private static string[] users = { "", "", "" };
        private static string[] passwords = { "", "", "" };

        public static void Parse(string[] args)
        {
            // Every field is reset first, so a second Parse call starts from the defaults and
            // keeps nothing from the previous arguments.
            type = "";
            configuration = "";
            writeConfig = false;
            run = false;
            top = false;
            broadcast = "";
            users = new string[] { "", "", "" };
            passwords = new string[] { "", "", "" };

            foreach (string arg in args)
            {
                // "/config:C:\a.xml" splits at its first colon, so the path keeps its drive.
                string name = arg;
                string value = "";
                // Without a colon the whole argument is the name and the value stays "", so "/run"
                // works. Flags ignore their value, so "/run:no" also sets run.
                int i = arg.IndexOf(':');
                if (i >= 0)
                {
                    name = arg.Substring(0, i);
                    value = arg.Substring(i + 1);
                }
                // Only the name is lowercased here, and each case decides about its value: type
                // and user values are lowercased, while config, broadcast and password values keep
                // their case.
                switch (name.ToLower())
                {
                    case "/type":
                        // Anything but ivk or plc is ignored, so "/type:x" after "/type:PLC" keeps
                        // "plc"; a later valid occurrence overrides an earlier one.
                        if (value.ToLower() == "ivk" || value.ToLower() == "plc") type = value.ToLower();
                        break;
                    case "/config":
                        configuration = value;
                        break;
                    case "/write":
                        writeConfig = true;
                        break;
                    case "/run":
                        run = true;
                        break;
                    case "/top":
                        top = true;
                        break;
                    case "/broadcast":
                        broadcast = value;
                        break;
                    case "/user1":
                    case "/user2":
                    case "/user3":
                        if (value.ToLower() == "oper" || value.ToLower() == "nal" || value.ToLower() == "pov")
                            users[name[5] - '1'] = value.ToLower();
                        break;
                    case "/password1":
                    case "/password2":
                    case "/password3":
                        // name[9] is the digit after "/password", so "/password3:1234" gives
                        // passwords[2] = "1234", stored exactly as typed.
                        passwords[name[9] - '1'] = value;
                        break;
                }
            }
        }

        public static string Type
        {
            get { return type; }
        }

        public static string Configuration
        {
            get { return configuration; }
        }

        public static bool WriteConfig
        {
            get { return writeConfig; }
        }

        public static bool Run
        {
            get { return run; }
        }

        public static bool Top
        {
            get { return top; }
        }

        public static string Broadcast
        {
            get { return broadcast; }
        }

        public static string User1
        {
            get { return users[0]; }
        }

        public static string User2
        {
            get { return users[1]; }
        }

        public static string User3
        {
            get { return users[2]; }
        }

        public static string Password1
        {
            get { return passwords[0]; }
        }

        public static string Password2
        {
            get { return passwords[1]; }
        }

        public static string Password3
        {
            get { return passwords[2]; }
        }
    }
}
