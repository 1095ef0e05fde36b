namespace OCFResultAdapter
{
    /// <summary>
    /// Console start: the command line is the report string handed to <see cref="CDXEventAdapter"/>.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            return new CDXEventAdapter(string.Join(" ", args)).WriteLogs() ? 0 : 1;
        }
    }
}
