namespace VelbeRa.Controls.Mvvm.Commands
{
    public static class CommandExtensions
    {
        /// <summary>True when o can be passed as a T: it is a T, or it is null and T accepts null.</summary>
        public static bool IsValidParameter<T>(this object o)
        {
            if (o is T)
                return true;

            return o == null && default(T) == null;
        }
    }
}
