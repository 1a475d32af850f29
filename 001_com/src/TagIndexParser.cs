/*
 * Parses a tag name for a "::" prefix, up to three comma-separated array indexes inside its last
 * bracket pair, and a numeric bit number after its last dot. Parse resets every field first, so
 * one instance can be reused, and the constructor that takes a name just calls it.
 */
using System;

internal class TagIndexParser
{
    private bool _global;
    private int _numindexes;
    private int _xval;
    private int _yval;
    private int _zval;
    private int _structbitnum = -1;
    private bool _hasstructbitnum;

    public TagIndexParser() { }

    public TagIndexParser(string tagname)
    {
        Parse(tagname);
    }

    public void Parse(string tagname)
    {
        _numindexes = 0;
        _xval = 0;
        _yval = 0;
        _zval = 0;
        _structbitnum = -1;
        _hasstructbitnum = false;

        if ((_global = tagname.StartsWith("::")) == true)
            _global = true;
        // Only the last '[' and ']' are read, wherever they sit; e.g. "Arr[1,2].Val" gives
        // DimensionCount 2, Dim1Index 1 and Dim2Index 2. A non-numeric part makes Convert.ToInt32
        // throw FormatException.
        int numstart = tagname.LastIndexOf('[');
        int numend = tagname.LastIndexOf(']');

        // process array indexes
        if (ExistsNumber(numstart) && ExistsNumber(numend))
        {
            string[] arrayparts = tagname.Substring(numstart + 1, numend - numstart - 1).Split(new char[] { ',' });
            _numindexes = arrayparts.Length;
            if (_numindexes == 3)
                _zval = Convert.ToInt32(arrayparts[2]);
            if (_numindexes >= 2)
                _yval = Convert.ToInt32(arrayparts[1]);
            if (_numindexes >= 1)
                _xval = Convert.ToInt32(arrayparts[0]);
        }

        int specificitempos = tagname.LastIndexOf(".");
        // process struct bit number which is everything after last '.'
        if (ExistsNumber(specificitempos))
        {
            string bitstr = tagname.Substring(specificitempos + 1);
            // Only a digit right after the last dot counts as a bit number. "Tag.5" gives BitIndex
            // 5, while "Tag.Val" leaves it at -1.
            if (bitstr[0] >= '0' && bitstr[0] <= '9')
            {
                _structbitnum = Convert.ToInt32(tagname.Substring(specificitempos + 1));
                this._hasstructbitnum = true;
            }
        }
    }

    private bool ExistsNumber(int num)
    {
        return (!(num == -1));
    }

    // Property access to Addressing indexes
    public bool HasPrefix { get { return _global; } }
    public int Dim3Index { get { return _zval; } }
    public int Dim2Index { get { return _yval; } }
    public int Dim1Index { get { return _xval; } }
    public int DimensionCount { get { return _numindexes; } }
    public int BitIndex { get { return _structbitnum; } }
    public bool HasBitIndex { get { return _hasstructbitnum; } }
}
