/*
 * Custom setup actions that the Windows installer runs around an install and an uninstall. Before
 * installing or uninstalling, any running monitor process is stopped so its files can be replaced
 * or removed. After install, the config.ini under the target directory is rewritten so each uid=
 * line carries the uid passed as a setup parameter. Once the install is committed, the monitor
 * executable is started from this assembly's folder. Failures while stopping or starting the
 * monitor are only written to the console, while errors in the config rewrite propagate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;

namespace NormeTia
{
    [RunInstaller(true)]
    public class Installer1 : Installer
    {
        private System.ComponentModel.IContainer components;

        //检测或删除已存在的进程
        private void KillProcessByName(String processName)
        {
            try
            {
                // The name is matched without the ".exe" extension; when nothing matches, the
                // array is empty and the loop does nothing.
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (Process currentProcess in processes)
                {
                    currentProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                // An exception from one Kill skips the remaining processes; it is only logged, so
                // setup continues.
                Console.WriteLine("{0}", ex.Message);
            }
        }

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);

            {
                //安装前终止Monitor进程
                KillProcessByName("WelneLixPrintServiceMonitor");

                return;
            }
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            
            //获取安装时输入的用户ID和注册路径
            String uid = Context.Parameters["uid"];
            String appPath = Context.Parameters["targetdir"];

            Console.WriteLine("uid={0} appPath={1}", uid,appPath);

            //往config.ini写入uid，确保后续更新时UUCome用户信息依然有效
            if (!string.IsNullOrWhiteSpace(uid) && !string.IsNullOrWhiteSpace(appPath))
            {
                var configFile = appPath + @"\config\config.ini";

                //先读出来
                string line;
                string content = "";
                // The config file must already exist; a missing file throws out of OnAfterInstall.
                using (StreamReader sr = new StreamReader(configFile))
                {
                    line = sr.ReadLine();
                    while (line != null)
                    {
                        //查看是否包含uid
                        if(!line.Contains("uid="))
                        {
                            //把所有内容取出来，在重新写回去
                            content = content + line + Environment.NewLine;
                        }
                        else //line.Contains("uid=")
                        {
                            // Any line containing "uid=" anywhere is replaced whole, so "olduid=5"
                            // becomes "uid=" plus the trimmed uid; if no such line exists, no uid
                            // is added.
                            content = content + "uid=" + uid.Trim() + Environment.NewLine;
                        }
                        line = sr.ReadLine();
                    }
                }

                // The text is fully rebuilt before writing because the reader holds the file open
                // until its using block ends; every line, including the last, ends with a newline.
                File.WriteAllText(configFile, content);
            }

            return;
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted(savedState);
            //启动后台更新监视程序
            try
            {
                // The started monitor inherits this working directory, the folder containing this
                // assembly.
                System.IO.Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)+"\\WelneLixPrintServiceMonitor.exe");
            }
            catch (Exception ex)
            {
                Console.WriteLine("{0}", ex.Message);
            }

            return;
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            base.OnBeforeUninstall(savedState);
            
            {
                //卸载前终止Monitor进程
                KillProcessByName("WelneLixPrintServiceMonitor");

                return;
            }
        }

        public Installer1()
    {
        InitializeComponent();
    }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // components is created in InitializeComponent and is released here only on
                // explicit disposal.
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
