/*
 * Overwrites one file with another after ending a named process that may hold it open. It kills
 * each matching process, then copies the first argument's file onto the second argument's path,
 * retrying on IO errors. Every outcome waits for Enter before exiting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UpdateLiveSetter
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Expects exactly a source path and a destination path; otherwise it waits for Enter
            // and exits.
            if (args.Length != 2)
            {
                Console.Write("瞎玩啥呢(");
                Console.ReadLine();
                return;
            }
            Console.Write("按回车开始更新插件,期间会关闭弹幕姬进程确保能够操作插件");
            Console.ReadLine();
            // The empty outer catch swallows a rethrown kill failure, so this loop starts another
            // pass.
            while (true)
            {
                try
                {
                    foreach (var p in Process.GetProcessesByName("Bililive_dm"))
                        try
                        {
                            p.Kill();
                            Console.WriteLine("已终止弹幕姬进程(PID:" + p.Id + ")");
                        }
                        catch
                        {
                            Console.Write("尝试终止弹幕姬进程失败,请手动终止后回车");
                            Console.ReadLine();
                            // Rethrowing skips the copy step, so the next pass tries killing
                            // again.
                            throw;
                        }
                    // Up to 100 attempts. An IOException on attempts 0–98 sleeps 500 ms, about
                    // 49.5 s in all, before the 100th failure is reported.
                    for (var i = 0; i < 100; i++)
                        try
                        {
                            new FileInfo(args[0]).CopyTo(args[1], true);
                            Console.Write("更新成功!按回车退出...");
                            Console.ReadLine();
                            return;
                        }
                        catch (IOException e)
                        {
                            if (i == 99)
                            {
                                Console.Write("尝试更新插件时发生未知错误\n" + e + "\n请截图发送至feedback@mail.example 谢谢");
                                Console.ReadLine();
                                return;
                            }
                            Thread.Sleep(500);
                        }
                        catch (Exception e)
                        {
                            Console.Write("尝试更新插件时发生未知错误\n" + e + "\n请截图发送至feedback@mail.example 谢谢");
                            Console.ReadLine();
                            return;
                        }
                }
                catch
                {
                }
            }
        }
    }
}
