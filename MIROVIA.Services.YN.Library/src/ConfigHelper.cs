/*
 * Reads appSettings values and builds the database connection string from the setting named by
 * ConfigKey.ConnectString. The Password part of that string is replaced by its decryption through
 * EncryDecryHelper.DESDecrypt. Both methods return an empty string when the key is missing or any
 * error is raised.
 */
using System;
using System.Configuration;
using System.Linq;
using MIROVIA.Services.YN.Model;

namespace MIROVIA.Services.YN.Library
{
    /// <summary>
    /// Config帮助类
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// 获取节点value值
        /// </summary>
        /// <param name="KeyName"></param>
        /// <returns></returns>
        public static string GetConfigValue(string KeyName)
        {
            string Value = string.Empty;
            try
            {
                // Checking AllKeys first makes a missing key give an empty string instead of null.
                if (ConfigurationManager.AppSettings.AllKeys.Contains(KeyName))
                {
                    Value = ConfigurationManager.AppSettings[KeyName];
                }
            }
            catch (Exception)
            {
            }
            return Value;
        }

        /// <summary>
        /// 获取Config中的数据库链接
        /// </summary>
        /// <returns></returns>
        public static string GetDBConnectionValue()
        {
            string Value = string.Empty;
            try
            {
                string connectionValue = GetConfigValue(ConfigKey.ConnectString);
                if (!string.IsNullOrWhiteSpace(connectionValue))
                {
                    string[] connectionValues = connectionValue.Split(';');
                    for (int i = 0; i < connectionValues.Count(); i++)
                    {
                        // Only the first segment containing "Password" is rewritten, and the
                        // rewritten segment ends in ";". For example, "Server=s;Password=abc"
                        // becomes "Server=s;Password=<decrypted>;", while "Password=abc;Server=s"
                        // becomes "Password=<decrypted>;;Server=s".
                        if (connectionValues[i].Contains("Password"))
                        {
                            string pwd = connectionValues[i].Replace("Password=", "");
                            string dePwd = EncryDecryHelper.DESDecrypt(pwd, "XXXX");
                            connectionValues[i] = $"Password={dePwd};";
                            break;
                        }
                    }
                    connectionValue = string.Join(";", connectionValues);
                }
                Value = connectionValue;
            }
            catch (Exception)
            {
            }
            return Value;
        }
    }
}
