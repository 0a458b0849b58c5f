/*
 * Splits and decodes incoming relay packets that are already plain text. ParseKind picks request,
 * control or answer from the leading characters. ParseMainPacket and ParseAnswerPacket first check
 * that kind, then cut fields at fixed character offsets into an item object. They return null on a
 * wrong kind or on input too short to cut. ParseAnswerType maps the answer's two-character command
 * code.
 */
using System;
using System.Text;
using EVBEBEX.Protocols;

namespace Relay.Parsing
{
    internal static class PacketParser
    {
        //Разбивает строку на части по разделителю 0x14
        public static string[] SplitTokens(string str)
        {
            // RemoveEmptyEntries drops empty pieces, so "a\x14\x14b" gives ["a","b"], and leading
            // or trailing separators add no tokens.
            char[] separators = Encoding.ASCII.GetChars(new byte[] { 20 });
            return str.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        //Получение типа сообщения из шифрованного пакета после его расшифровки
        public static PacketDefinitions.PacketKind ParseKind(string res)
        {
            // Stays the enum's zero value when no prefix matches or a check throws, e.g. on null,
            // "" or a one-character string other than "0".
            PacketDefinitions.PacketKind retValue = 0;
            try
            {
                //Запрос пакет
                if (res.Length <= 2 && res.Substring(0, 1) == "0")
                {
                    // Only strings of at most two characters count as requests, so "06" alone is a
                    // request while a longer "06..." reaches the answer check.
                    retValue = PacketDefinitions.PacketKind.Reqest;
                }
                //Управляющий пакет
                else if (res.Substring(0, 2) == "15")
                {
                    retValue = PacketDefinitions.PacketKind.Main;
                }
                //Ответ пакет
                else if (res.Substring(0, 2) == "06")
                {
                    retValue = PacketDefinitions.PacketKind.Answer;
                }
            }

            catch
            { }
            return retValue;

        }
        //Получение типа ответа из дешифрованного пакета
        static public AnswerType ParseAnswerType(string str)
        {
            AnswerType answerType;
            // Any other code, including null, falls through to AnswerType.None.
            if (str == "00")
            {
                answerType = AnswerType.CommandArm;
                return answerType;
            }
            if (str == "01")
            {
                answerType = AnswerType.CommandDisarm;
                return answerType;
            }

            if (str == "05")
            {
                answerType = AnswerType.CommandOutOn;
                return answerType;
            }

            if (str == "06")
            {
                answerType = AnswerType.CommandOutOff;
                return answerType;
            }
            answerType = AnswerType.None;
            return answerType;
        }

        //Рaзбирает основной пакет
        public static ItemMainPacket ParseMainPacket(string str, bool isHex)
        {
            ItemMainPacket item;
            try
            {
                if (ParseKind(str) == PacketDefinitions.PacketKind.Main)
                {
                    // At zero the layout is kind 0-1, product 2-3, source serial 4, serial 5-12,
                    // label 13-16, status 17-18, force 19-21, so at least 22 characters are
                    // needed.
                    int diff1 = 0;
                    string product = str.Substring(2, 2);
                    string srcSerialNum = str.Substring(4, 1);
                    //Серийный hex номер
                    string serialNum = EVBEBEX.Protocols.HelpersMain.NullDelete(str.Substring(5, 8));
                    //Проверяем, что серийный номер записан в 16-ричном формате
                    if (isHex == true)
                    {
                        // Item2 replaces the serial only when Item1 is true; otherwise the
                        // NullDelete result is kept.
                        Tuple<bool, string> tmp = EVBEBEX.Protocols.HelpersMain.NumIsHex(serialNum);
                        if (tmp.Item1 !=false)
                        {
                            serialNum=tmp.Item2;
                           
                        }
 
                    }
                    string label = str.Substring(13, 4);
                    // Only the first label character is rewritten: "A1F2" becomes "01F2", while
                    // "18A0" stays unchanged.
                    label = label.Substring(0, 1).Replace("8", "0").Replace("A", "0") + label.Substring(1);
                    string devicesStatus = EVBEBEX.Protocols.HelpersMain.NullDelete(str.Substring(17+diff1, 2));
                    string devicesForce = EVBEBEX.Protocols.HelpersMain.NullDelete(str.Substring(19 + diff1, 3));
                    item = new ItemMainPacket(srcSerialNum, product, serialNum, label, devicesStatus, devicesForce);
                }
                else
                {
                    item = null;
                }

            }
            catch
            {

                // Any exception, such as Substring on a too-short string, gives null, the same as
                // a wrong packet kind.
                item = null;
            }
            return item;
        }
        //Разбирает ответ пакета
        public static ItemAnswerPacket ParseAnswerPacket(string str, bool isHex)
        {
            ItemAnswerPacket item;
            //Если ответный пакет
            try
            {
                if (ParseKind(str) == PacketDefinitions.PacketKind.Answer)
                {
                    // Answer layout: kind 0-1, serial 2-9, answer code 10-11, errors 12-13, param
                    // 14-16, executed flag 17, so at least 18 characters are needed.
                    string SerialNumber = EVBEBEX.Protocols.HelpersMain.NullDelete(str.Substring(2,8));
                    if (isHex == true)
                    {
                        Tuple <bool, string> temp = EVBEBEX.Protocols.HelpersMain.NumIsHex(SerialNumber);
                        if (temp.Item1 == true)
                        {
                            SerialNumber = temp.Item2;
                        }
                    }
                    AnswerType answerType = ParseAnswerType(str.Substring(10,2));
                    string errors = str.Substring(12, 2);
                    string param = str.Substring(14, 3);
                    
                    // Only a "0" at position 17 means executed; any other character gives false.
                    bool isExecuted = str.Substring(17, 1) == "0" ? true : false;
                    item = new ItemAnswerPacket(answerType, SerialNumber, errors, param, isExecuted);
                }
                else
                {
                    item = null;
                }
            }

            catch
            {
                item = null;
            }
            return item;

        }
    }
}
