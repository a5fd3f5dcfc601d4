// Stand-in for System.Drawing.Printing, which .NET does not run on Linux: the types that TaskService.Main()
// uses. Print() raises PrintPage once, and the page's Graphics writes the drawn text to standard output.
namespace System.Drawing
{
    public class Font
    {
        public Font(string familyName, float emSize)
        {
        }
    }

    public class Brush
    {
    }

    public static class Brushes
    {
        public static Brush Black { get; } = new Brush();
    }

    public class Graphics
    {
        public void DrawString(string s, Font font, Brush brush, float x, float y)
        {
            Console.WriteLine(s);
        }
    }
}

namespace System.Drawing.Printing
{
    public class PrintPageEventArgs : EventArgs
    {
        public Graphics Graphics { get; } = new Graphics();
    }

    public delegate void PrintPageEventHandler(object sender, PrintPageEventArgs e);

    public class PrintDocument
    {
        public event PrintPageEventHandler PrintPage;

        public void Print()
        {
            PrintPage?.Invoke(this, new PrintPageEventArgs());
        }
    }
}
