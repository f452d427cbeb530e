/*
 * Runs as a command-line sensor that checks one NetApp LUN, chosen by UUID, and prints a single
 * PRTG result object to standard output. Main first registers every setting it knows and then
 * parses the arguments; if parsing fails, only an error result is printed. Otherwise it connects
 * to the server, reads the system and API versions, fetches the LUN counters and turns them into
 * channels: a numeric state, free bytes, free percent and, when the server reports them, six I/O
 * counters. Each exception type caught around the server work prints its own error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Paessler.Xml;
using Paessler.Config;
using Paessler.Logging;
using NetApp.Manage;
using NetAppOntapAPI;
using NetAppUtils;
using System.Diagnostics;

namespace Paessler
{
    /// <summary>
    /// Holds only the entry point; no state is kept outside Main.
    /// </summary>
    class LunSensor
    {
    /// <summary>
    /// Settings are registered before parseArguments runs, and values are read by name only after a
    /// successful parse.
    /// </summary>
    static void Main(string[] args)
    {
        Prtg prtg;

        // Config Arguments
        Config.Config config = Config.Config.Instance;

        config.Items.Add(
            new ConfigItem(
                "Host",
                "host",
                "The host address of the server",
                true
            )
        );

        config.Items.Add(
            new ConfigItem(
                "User",
                "user",
                "The user to login",
                true
            )
        );

        config.Items.Add(
            new ConfigItem(
                "Password",
                "password",
                "The password for login",
                true
            )
        );

        // Defaults to 443 and is bounded to the valid TCP port range of 1 to 65535.
        config.Items.Add(
                new ConfigItemInteger(
                "Port",
                "port",
                "The port of the server",
                443
            )
            {
                Minimum = 1,
                Maximum = 65535,
            }
        );

        // Stored as an integer and turned into a flag later with Convert.ToBoolean, so 0 means
        // plain HTTP and any nonzero value means HTTPS.
        config.Items.Add(
            new ConfigItemInteger(
                "HTTPS",
                "https",
                "Use secure connection via HTTPS",
                1
            )
        );

        config.Items.Add(
            new ConfigItem(
                "SensorID",
                "sensorid",
                "The ID of the sensor",
                true
            )
        );

        // Passed straight to the server connection; no minimum or maximum is set here.
        config.Items.Add(
            new ConfigItemInteger(
                "Timeout",
                "timeout",
                "Timeout limit",
                60
            )
        );

        // This value picks the LUN whose counters are fetched below.
        config.Items.Add(
            new ConfigItem(
                "UUID",
                "uuid",
                "Nic UUID",
                true
            )
        );

        // file logging
        config.Items.Add(
            new ConfigItem(
                "Debug",
                "debug",
                "Path to debug log",
                false
            )
        );

        // cache directory
        config.Items.Add(
            new ConfigItem(
                "Cache",
                "cache",
                "Path to cache directory",
                false
            )
        );

        // parseArguments fills this with the text shown to PRTG when the arguments are rejected.
        string message;

        if (!config.parseArguments(args, out message))
        {
            // A Prtg built with true as its second argument reports a failure; every catch block
            // below uses the same form.
            prtg = new Prtg(message, true);
            Console.WriteLine(prtg);
        }
        else
        {

            string host = config["Host"] as string;
            string user = config["User"] as string;
            string password = config["Password"] as string;
            // An unboxing cast needs the stored value to be an int. These reads run outside the
            // try, so a failure here is not handled by the catch blocks below.
            int port = (int)(config["port"]);
            // Here we read in the sensor id, this is a unique numerical ID assigned by PRTG
            string sensor = config["sensorid"] as string;
            int timeout = (int)(config["Timeout"]);

            // The logger is created before the try so that every catch block can write to it.
            Logger logger = Utils.CreateLogger(config);
            bool https = Convert.ToBoolean(config["https"]);
            string uuid = config["UUID"] as string;

            try
            {
                NetAppServer server = new NetAppServer(host, port, user, password, https, timeout, ref logger);
                logger.Debug(string.Format("Server: {0}", server.Info()));
                Dictionary<string, string> data;

                // The version values are converted with Utils.Convert, so a missing key or a
                // non-numeric value throws and falls through to the generic handler.
                Dictionary<string, string> version = server.getVersion();
                int generation = Utils.Convert<int>(version["generation"], "gen");
                int major = Utils.Convert<int>(version["major"], "major");
                int minor = Utils.Convert<int>(version["minor"], "minor");

                // Only the API version is written to the debug log.
                Dictionary<string, string> api = server.getAPIVersion();
                int api_major = Utils.Convert<int>(api["major-version"], "api_major");
                int api_minor = Utils.Convert<int>(api["minor-version"], "api_minor");
                logger.Debug(string.Format("Ontapi: {0}.{1}", api_major, api_minor));

                // The code below reads the keys state, size and size-used, plus the I/O counters
                // when read-ops is present.
                data = server.getLunCounter(uuid);

                prtg = new Prtg("OK");

                // Maps the state text to the numbers the PRTG lookup expects: online 0, offline 1,
                // foreign_lun_error 2, nvfail 3, space_error 4. Any other text also gives 0, so it
                // shows the same as online.
                int state;
                switch (data["state"])
                {
                    case "online":
                        state = 0;
                        break;
                    case "offline":
                        state = 1;
                        break;
                    case "foreign_lun_error":
                        state = 2;
                        break;
                    case "nvfail":
                        state = 3;
                        break;
                    case "space_error":
                        state = 4;
                        break;
                    default:
                        state = 0;
                        break;
                }

                // The value lookup turns the numeric state into a named state in PRTG.
                prtg.Results.Add(new Result("Lun State", state)
                {
                    Unit = UnitType.Custom,
                    ValueLookup = "prtg.standardlookups.netapp.lunstate"
                });

                ulong size_total = Utils.Convert<ulong>(data["size"], "size");
                ulong size_used = Utils.Convert<ulong>(data["size-used"], "size_used");
                // The division is done in floating point, so a size of zero does not throw. For
                // example, size 1000 with 250 used gives (1 - 0.25) * 100 = 75 percent and 750
                // bytes free.
                double size = ((1.0 - (double)size_used / size_total) * 100);
                ulong bytes_available = (size_total - size_used);

                prtg.Results.Add(new Result("Bytes free", bytes_available)
                {
                    Unit = UnitType.BytesDisk,
                    DecimalMode = DecimalModeType.Auto
                });

                // The percentage is narrowed to float for the result; the byte count above stays
                // an unsigned 64-bit value.
                prtg.Results.Add(new Result("Bytes free %", (float)size)
                {
                    Unit = UnitType.Percent,
                    DecimalMode = DecimalModeType.Auto
                });

                // Only read-ops is checked. The other five keys are read unchecked, so if one is
                // missing a KeyNotFoundException reaches the generic handler and no channels are
                // printed.
                if(data.ContainsKey("read-ops"))
                {
                        ulong other_ops = Utils.Convert<ulong>(data["other-ops"], "other-ops");
                        // Difference mode makes PRTG show the change since the previous scan
                        // rather than the raw running total.
                        prtg.Results.Add(new Result("Other ops", other_ops)
                        {
                            Unit = UnitType.Count,
                            Mode = Paessler.Xml.ModeType.Difference,
                            DecimalMode = DecimalModeType.Auto
                        });
                        
                    ulong read_blocks = Utils.Convert<ulong>(data["read-blocks"], "read-blocks");
                        prtg.Results.Add(new Result("Read blocks", read_blocks)
                        {
                            Unit = UnitType.Count,
                            Mode = Paessler.Xml.ModeType.Difference,
                            DecimalMode = DecimalModeType.Auto
                        });
                        
                    ulong read_ops = Utils.Convert<ulong>(data["read-ops"], "read-ops");
                        prtg.Results.Add(new Result("Read ops", read_ops)
                        {
                            Unit = UnitType.Count,
                            Mode = Paessler.Xml.ModeType.Difference,
                            DecimalMode = DecimalModeType.Auto
                        });
                        
                    ulong scsi_errors = Utils.Convert<ulong>(data["scsi-errors"], "scsi-errors");
                        prtg.Results.Add(new Result("SCSI errors", scsi_errors)
                        {
                            Unit = UnitType.Count,
                            Mode = Paessler.Xml.ModeType.Difference,
                            DecimalMode = DecimalModeType.Auto
                        });
                        
                    ulong write_blocks = Utils.Convert<ulong>(data["write-blocks"], "write-blocks");
                        prtg.Results.Add(new Result("Write blocks", write_blocks)
                        {
                            Unit = UnitType.Count,
                            Mode = Paessler.Xml.ModeType.Difference,
                            DecimalMode = DecimalModeType.Auto
                        });
                        
                    ulong write_ops = Utils.Convert<ulong>(data["write-ops"], "write-ops");
                        prtg.Results.Add(new Result("Write ops", write_ops)
                        {
                            Unit = UnitType.Count,
                            Mode = Paessler.Xml.ModeType.Difference,
                            DecimalMode = DecimalModeType.Auto
                        });
                        
                }
                
                

                // Output is written only after all channels are added, so an exception part way
                // through never prints a partial result.
                Console.WriteLine(prtg.ToString());
            }
            catch (System.TimeoutException ex)
            {
                // The exception text is joined to "Timeout" with no separator between them.
                prtg = new Prtg("Timeout" + ex.Message, true);
                Console.WriteLine(prtg.ToString());
            }
            catch (NaAuthException ex)
            {
                // The auth, API and protocol handlers all log the message and any inner exception
                // message, then print a fixed error text.
                logger.Error(string.Format("Auth Error Exception: {0}", ex.Message));
                if (ex.InnerException != null) logger.Error(string.Format("Auth Error Exception Inner Exception: {0}", ex.InnerException.Message));
                prtg = new Prtg("Bad login/password ", true);
                Console.WriteLine(prtg.ToString());
            }
            catch (NaApiFailedException ex)
            {
                logger.Error(string.Format("API Failed Exception: {0}", ex.Message));
                if (ex.InnerException != null) logger.Error(string.Format("API Failed Exception Inner Exception: {0}", ex.InnerException.Message));
                prtg = new Prtg("API failed", true);
                Console.WriteLine(prtg.ToString());
            }
            catch (NaProtocolException ex)
            {
                logger.Error(string.Format("Protocol Error Exception: {0}", ex.Message));
                if (ex.InnerException != null) logger.Error(string.Format("Protocol Error Exception Inner Exception: {0}", ex.InnerException.Message));
                prtg = new Prtg("Protocol Error", true);
                Console.WriteLine(prtg.ToString());
            }
            catch (Exception ex)
            {
                // Catches everything else inside the try, including missing dictionary keys and
                // failed value conversions, and reports a generic error.
                logger.Error(string.Format("Error Exception: {0}", ex.Message));
                if (ex.InnerException != null) logger.Error(string.Format("Error Exception Inner Exception: {0}", ex.InnerException.Message));
                prtg = new Prtg("Error", true);
                Console.WriteLine(prtg.ToString());
            }

            // Waits for Enter only under a debugger, so the console window stays open to show the
            // output.
            if (Debugger.IsAttached) Console.ReadLine();
        }
        }
    }
}
