// Inert stand-in for the missing hidden-string holder om.apj: it decodes nothing and every member returns "".
public static class om
{
    public static readonly apj apj = new();
}

public sealed class apj
{
    public string BG() => "";
    public string DX() => "";
    public string Dw() => "";
    public string Dx() => "";
    public string Q() => "";
}
