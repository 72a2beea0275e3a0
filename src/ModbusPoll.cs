using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace DradaRel
{
    /// <summary>
    /// The poll queue: the read commands that cover the polled parameters, and the pending write
    /// commands built from edited values.
    /// </summary>
    public class ModbusPoll
    {
        private const int MaxReadCount = 125;
        private const int MaxWriteCount = 123;

        private List<ModbusCommand> readList = new List<ModbusCommand>();
        private List<ModbusCommand> writeList = new List<ModbusCommand>();
        private object writeLock = new object();

        /// <summary>
        /// Replaced as a whole by GenerateReadCmdList, so a list already taken is never changed.
        /// </summary>
        public List<ModbusCommand> ReadList
        {
            get { return readList; }
        }

        /// <summary>
        /// Hands over the pending write commands and empties the queue; null when none are pending.
        /// </summary>
        public List<ModbusCommand> WriteList
        {
            get
            {
                lock (writeLock)
                {
                    if (writeList.Count == 0) return null;
                    List<ModbusCommand> list = writeList;
                    writeList = new List<ModbusCommand>();
                    return list;
                }
            }
        }

        /// <summary>
        /// One function-3 command per run of registers without a gap, at most 125 registers each.
        /// Null entries are skipped.
        /// </summary>
        public void GenerateReadCmdList(List<CXParam> paramsList)
        {
            SortedSet<int> registers = new SortedSet<int>();
            foreach (CXParam p in paramsList)
            {
                if (p == null) continue;
                for (int i = 0; i < p.Size; i++)
                    registers.Add(p.Address - 1 + i);
            }
            List<ModbusCommand> list = new List<ModbusCommand>();
            ModbusReadCommand cmd = null;
            foreach (int r in registers)
            {
                if (cmd == null || r != cmd.Address + cmd.Count || cmd.Count >= MaxReadCount)
                {
                    cmd = new ModbusReadCommand();
                    cmd.Cmd = 3;
                    cmd.Address = (ushort)r;
                    cmd.Count = 0;
                    list.Add(cmd);
                }
                cmd.Count++;
            }
            readList = list;
        }

        /// <summary>
        /// Turns the Value of each manually changed parameter into registers, merges runs without a
        /// gap into function-16 commands of at most 123 registers and adds them to the pending
        /// writes. Bits of one bmask register changed together all land in one value.
        /// </summary>
        public void GenerateWriteCmdList(List<CXParam> paramsList)
        {
            SortedDictionary<int, ushort> registers = new SortedDictionary<int, ushort>();
            foreach (CXParam p in paramsList)
            {
                if (!p.ManualChanged) continue;
                int address = p.Address - 1;
                string value = p.Value;
                // A value that does not convert for its type is left out; the next poll shows
                // the controller's value in its place.
                try
                {
                    switch (p.Type)
                    {
                        case "int":
                            registers[address] = (ushort)Convert.ToInt32(getOptionValue(p, value));
                            break;
                        case "ulong":
                            setUInt32(registers, address, Convert.ToUInt32(value));
                            break;
                        case "float":
                            setUInt32(registers, address, (uint)BitConverter.SingleToInt32Bits((float)parseDouble(value)));
                            break;
                        case "double":
                            {
                                ulong v = (ulong)BitConverter.DoubleToInt64Bits(parseDouble(value));
                                setUInt32(registers, address, (uint)(v >> 32));
                                setUInt32(registers, address + 2, (uint)v);
                            }
                            break;
                        case "string":
                            {
                                byte[] buff = new byte[p.Point * 2];
                                byte[] text = Encoding.GetEncoding(1251).GetBytes(value);
                                Array.Copy(text, buff, Math.Min(text.Length, buff.Length));
                                for (int i = 0; i < p.Point; i++)
                                    registers[address + i] = (ushort)((buff[i * 2] << 8) | buff[i * 2 + 1]);
                            }
                            break;
                        case "bmask":
                            {
                                // Same mask as updateParamsValues reads.
                                ushort mask;
                                if (p.Editable)
                                {
                                    mask = (ushort)(1 << p.Point);
                                }
                                else mask = p.Point;
                                ushort v;
                                if (!registers.TryGetValue(address, out v))
                                    v = CGlobal.ModbusSpace.GetUInt16(address);
                                if (Convert.ToInt32(getOptionValue(p, value)) == 0) v &= (ushort)~mask; else v |= mask;
                                registers[address] = v;
                            }
                            break;
                    }
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            List<ModbusCommand> list = new List<ModbusCommand>();
            int start = 0;
            List<ushort> values = new List<ushort>();
            foreach (KeyValuePair<int, ushort> r in registers)
            {
                if (values.Count > 0 && (r.Key != start + values.Count || values.Count >= MaxWriteCount))
                {
                    list.Add(createWriteCommand(start, values));
                    values = new List<ushort>();
                }
                if (values.Count == 0) start = r.Key;
                values.Add(r.Value);
            }
            if (values.Count > 0) list.Add(createWriteCommand(start, values));

            lock (writeLock)
            {
                writeList.AddRange(list);
            }
        }

        private static ModbusWriteCommand createWriteCommand(int address, List<ushort> values)
        {
            ModbusWriteCommand cmd = new ModbusWriteCommand();
            cmd.Address = (ushort)address;
            cmd.Values = values.ToArray();
            return cmd;
        }

        /// <summary>
        /// Values are shown with option captions; a caption gives back its option's value.
        /// </summary>
        private static string getOptionValue(CXParam p, string value)
        {
            CXParam.COption o = p.Options.Find(x => x.Caption == value);
            if (o == null) return value;
            return o.Value;
        }

        /// <summary>
        /// Values are shown in the current culture, so either ',' or '.' may be the decimal point.
        /// </summary>
        private static double parseDouble(string value)
        {
            return double.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static void setUInt32(SortedDictionary<int, ushort> registers, int address, uint value)
        {
            registers[address] = (ushort)(value >> 16);
            registers[address + 1] = (ushort)value;
        }
    }
}
