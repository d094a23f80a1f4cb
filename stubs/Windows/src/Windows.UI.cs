// Inert stand-in for the Windows App SDK / WinRT types that 009 calls; nothing here runs on this machine.
namespace Windows.UI;

public struct Color
{
    public byte A { get; set; }
    public byte R { get; set; }
    public byte G { get; set; }
    public byte B { get; set; }
}
