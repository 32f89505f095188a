// Stands in for the 3D engine program that Scene.Run starts: it logs its arguments beside itself and exits 0.
namespace Viewer;

using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "viewer.log"), string.Join(" ", args) + Environment.NewLine);
        return 0;
    }
}
