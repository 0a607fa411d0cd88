/*
 * Runs as a one-shot command-line tool that opens a cash drawer. It reads a JSON object from the
 * first argument into ArgsObj and checks DeviceType and PortName. It then either writes a fixed
 * byte sequence to a matching serial port or calls the native Sektor functions. Every outcome ends
 * up in one ResponseObj, which is printed as a single prefixed JSON line at the end. Main returns
 * no exit code, so a calling process reads the result from standard output.
 */
using System;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Media;
using UniDrawer.Entity;
using System.IO.Ports;

namespace UniDrawer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Created outside the try so the final print still runs when anything below throws.
            ResponseObj res = new ResponseObj();
            try
            {
                // Preset to a failure, so any path that sets nothing reports "01" with this
                // message. That covers an unrecognised DeviceType and an exception caught at the
                // bottom.
                res.ResponseCode = "01";
                res.ResponseMessage = "Unknown Error Occurred.";
                // With no arguments the tool acts as a version probe. It shows a dialog, which
                // blocks until dismissed, and still prints a success response carrying the
                // version.
                if (args.Length == 0)
                {
                    Util.WriteDebug("No Args Data Found!");
                    MessageBox.Show("Version: " + Util.version, "UniDrawer Version");
                    res.ResponseCode = "00";
                    res.ResponseMessage = "Version: " + Util.version;
                }
                else
                {
                    Util.WriteDebug("Args Data: " + args[0]);
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // Only args[0] is read, and it must be a JSON object such as
                    // {"PortName":"COM3","DeviceType":"Posiflex"}. Malformed JSON throws and falls
                    // to the outer catch, leaving the preset "01" response. So does the literal
                    // null, which yields a null argsData that throws on the next line.
                    ArgsObj argsData = serializer.Deserialize<ArgsObj>(args[0]);

                    // DeviceType is checked before PortName, so when both are missing only the
                    // DeviceType message is reported. PortName is required even for Sektor, which
                    // never uses it.
                    if (argsData.DeviceType == null || argsData.DeviceType.Equals(""))
                    {
                        res.ResponseCode = "01";
                        res.ResponseMessage = "Missing Required Param: DeviceType.";
                    }
                    else if (argsData.PortName == null || argsData.PortName.Equals(""))
                    {
                        res.ResponseCode = "01";
                        res.ResponseMessage = "Missing Required Param: PortName.";
                    } 
                    else if (argsData.DeviceType.Equals("Posiflex"))
                    {
                        bool isPortFound = false;
                        // The requested name must appear among the ports the system reports. The
                        // comparison is exact, so "com3" does not match "COM3".
                        string[] portName = SerialPort.GetPortNames();
                        if (portName.Length == 0)
                        {
                            Util.WriteDebug("No Port Available!");
                            res.ResponseCode = "01";
                            res.ResponseMessage = "No Port Detected.";
                        }
                        else
                        {
                            // At most one port is opened, because every path that reaches a match
                            // ends with break.
                            for (int i = 0; i < portName.Length; i++)
                            {
                                if (portName[i].Equals(argsData.PortName))
                                {
                                    // Set before opening, so an open or write failure is not later
                                    // reported as port not found.
                                    isPortFound = true;
                                    SerialPort port = new SerialPort();
                                    try
                                    {
                                        // Posiflex settings are 9600 baud, no parity, one stop bit
                                        // and 5-second timeouts. Data bits stay at the SerialPort
                                        // default.
                                        port.PortName = argsData.PortName;
                                        port.BaudRate = 9600;
                                        port.Parity = Parity.None;
                                        port.StopBits = StopBits.One;
                                        port.ReadTimeout = 5000;
                                        port.WriteTimeout = 5000;
                                        port.Open();
                                        // A single byte is written straight to the underlying
                                        // stream and nothing is read back. Success therefore means
                                        // only that the write returned.
                                        port.BaseStream.WriteByte(0x07);
                                    }
                                    catch (Exception e)
                                    {
                                        Util.WriteDebug(e.Message);
                                        Util.WriteDebug(e.StackTrace);
                                        res.ResponseCode = "01";
                                        res.ResponseMessage = "Exception Occurred.";
                                        // The error response is already set and isPortFound is
                                        // true. Leaving the loop here keeps the not-found check
                                        // below from overwriting it.
                                        break;
                                    }

                                    try
                                    {
                                        // A failure while closing is swallowed because the byte
                                        // has already been sent, so the call is still reported as
                                        // success.
                                        port.Close();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // Reached only after the open and write did not throw.
                                    res.ResponseCode = "00";
                                    res.ResponseMessage = "Success";
                                    break;
                                }
                            }
                            // True only when the loop saw no exact name match.
                            if (!isPortFound)
                            {
                                res.ResponseCode = "01";
                                res.ResponseMessage = "Port " + argsData.PortName + " Not Found.";
                            }
                        }
                    } else if (argsData.DeviceType.Equals("ETech")) {
                        // ETech follows the same lookup, open, write, close and response steps as
                        // Posiflex. It differs only in the bytes sent.
                        bool isPortFound = false;
                        string[] portName = SerialPort.GetPortNames();
                        if (portName.Length == 0)
                        {
                            Util.WriteDebug("No Port Available!");
                            res.ResponseCode = "01";
                            res.ResponseMessage = "No Port Detected.";
                        }
                        else
                        {
                            for (int i = 0; i < portName.Length; i++)
                            {
                                if (portName[i].Equals(argsData.PortName))
                                {
                                    isPortFound = true;
                                    SerialPort port = new SerialPort();
                                    try
                                    {
                                        port.PortName = argsData.PortName;
                                        port.BaudRate = 9600;
                                        port.Parity = Parity.None;
                                        port.StopBits = StopBits.One;
                                        port.ReadTimeout = 5000;
                                        port.WriteTimeout = 5000;
                                        port.Open();
                                        byte[] buf = new byte[5];
                                        buf[0] = 0x1b;
                                        buf[1] = 0x70;
                                        buf[2] = 0x00;
                                        buf[3] = 0x19;
                                        buf[4] = 0xFA;
                                        // The five bytes go out in one Write call, in index order.
                                        port.BaseStream.Write(buf, 0, buf.Length);
                                    }
                                    catch (Exception e)
                                    {
                                        Util.WriteDebug(e.Message);
                                        Util.WriteDebug(e.StackTrace);
                                        res.ResponseCode = "01";
                                        res.ResponseMessage = "Exception Occurred.";
                                        break;
                                    }

                                    try
                                    {
                                        port.Close();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    res.ResponseCode = "00";
                                    res.ResponseMessage = "Success";
                                    break;
                                }
                            }
                            if (!isPortFound)
                            {
                                res.ResponseCode = "01";
                                res.ResponseMessage = "Port " + argsData.PortName + " Not Found.";
                            }
                        }
                    } else if (argsData.DeviceType.Equals("Sektor")) {
                        // Sektor skips the serial port lookup and calls the native library, with
                        // initialisation before the open call and both using the same type
                        // argument. Neither call returns a status, so success is reported unless
                        // one throws. If one throws, for example when the library cannot be
                        // loaded, the outer catch leaves the preset "01" response.
                        Hisense.SektorCashdrawer.HSInitCashDrawer(20);
                        Hisense.SektorCashdrawer.HSOpenCashDrawer(20);
                        res.ResponseCode = "00";
                        res.ResponseMessage = "Success";
                    } else if (argsData.DeviceType.Equals("Clientron")) { //ClientRon
                        // Clientron repeats the serial flow, but opens the port at 110 baud.
                        bool isPortFound = false;
                        string[] portName = SerialPort.GetPortNames();
                        if (portName.Length == 0)
                        {
                            Util.WriteDebug("No Port Available!");
                            res.ResponseCode = "01";
                            res.ResponseMessage = "No Port Detected.";
                        }
                        else
                        {
                            for (int i = 0; i < portName.Length; i++)
                            {
                                if (portName[i].Equals(argsData.PortName))
                                {
                                    isPortFound = true;
                                    SerialPort port = new SerialPort();
                                    try
                                    {
                                        port.PortName = argsData.PortName;
                                        port.BaudRate = 110;
                                        port.Parity = Parity.None;
                                        port.StopBits = StopBits.One;
                                        port.ReadTimeout = 5000;
                                        port.WriteTimeout = 5000;
                                        port.Open();
                                        // The array has five slots but only four are assigned. The
                                        // last stays 0 from array initialisation and is sent as
                                        // well, since the write uses buf.Length.
                                        byte[] buf = new byte[5];
                                        buf[0] = 0x60;
                                        buf[1] = 0x28;
                                        buf[2] = 0x08;
                                        buf[3] = 0x01;
                                        port.BaseStream.Write(buf, 0, buf.Length);
                                    }
                                    catch (Exception e)
                                    {
                                        Util.WriteDebug(e.Message);
                                        Util.WriteDebug(e.StackTrace);
                                        res.ResponseCode = "01";
                                        res.ResponseMessage = "Exception Occurred.";
                                        break;
                                    }

                                    try
                                    {
                                        port.Close();
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    res.ResponseCode = "00";
                                    res.ResponseMessage = "Success";
                                    break;
                                }
                            }
                            if (!isPortFound)
                            {
                                res.ResponseCode = "01";
                                res.ResponseMessage = "Port " + argsData.PortName + " Not Found.";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only logs the error. The response keeps whatever code and message were last
                // assigned before the throw.
                Util.WriteDebug(ex.Message);
                Util.WriteDebug(ex.StackTrace);
            }
            JavaScriptSerializer serializerRes = new JavaScriptSerializer();
            // The fixed prefix lets a caller pick this line out of other console output, such as
            // debug messages. The payload looks like
            // {"ResponseCode":"00","ResponseMessage":"Success"}.
            Console.WriteLine("[UNIDRAWER-RESPONSE] " + serializerRes.Serialize(res));
        }
    }
}
