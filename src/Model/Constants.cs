using System;
using System.IO;

namespace Step.Model
{
    public static class Constants
    {
        public enum ERROR_LEVEL { INFO, WARNING, ERROR, FATAL }

        //Paths beside the program, whatever folder it is started from
        public static readonly string CANDY_DUMMYFILE_PATH = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "candies.dummy");
        public static readonly string LANGUAGE_PACK_DIRECTORY = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Languages") + Path.DirectorySeparatorChar;
    }
}
