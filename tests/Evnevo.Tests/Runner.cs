using System;
using System.Linq;
using System.Reflection;

namespace Evnevo.Tests
{
    /// <summary>
    /// Runs every public static method of the classes named *Tests in this assembly, prints each
    /// result and closes with "N passed, N failed"; the exit code is 1 when any test fails.
    /// </summary>
    internal static class Runner
    {
        private static int Main()
        {
            int passed = 0, failed = 0;
            var types = Assembly.GetExecutingAssembly().GetTypes().Where(t => t.Name.EndsWith("Tests")).OrderBy(t => t.Name);
            foreach (Type type in types)
            {
                foreach (MethodInfo test in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    try
                    {
                        test.Invoke(null, null);
                        passed++;
                        Console.WriteLine("PASS " + type.Name + "." + test.Name);
                    }
                    catch (TargetInvocationException ex)
                    {
                        failed++;
                        Console.WriteLine("FAIL " + type.Name + "." + test.Name + ": " + ex.InnerException.Message);
                    }
                }
            }
            Console.WriteLine("{0} passed, {1} failed", passed, failed);
            return failed == 0 ? 0 : 1;
        }

        public static void Check(bool condition, string what)
        {
            if (!condition)
            {
                throw new Exception(what);
            }
        }

        /// <summary>Waits up to ms milliseconds for condition, for work that runs on other threads.</summary>
        public static bool WaitUntil(Func<bool> condition, int ms = 8000)
        {
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); !condition(); System.Threading.Thread.Sleep(100))
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
            }
            return true;
        }

        public static void Equal(object expected, object actual, string what)
        {
            Check(Equals(expected, actual), what + ": expected <" + expected + "> but was <" + actual + ">");
        }
    }
}
