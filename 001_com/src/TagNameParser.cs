/*
 * Splits a tag name into its base name, array indexes and bit number; RoutePathBuilder runs one of
 * these on each dot-separated part. Unlike TagIndexParser, it reads brackets only when the last
 * '[' comes after the last '.'. It also produces BaseName.
 */
using JaltaTec.EvtaVel.AB.Logix;
using System;

/*
 * 
 *  "Output.Data[10].Addr.bit[0].HR".
 * 
 * Following the new ABLogix5000 syntax.
*/

internal class TagNameParser
{
    private bool _global;
    private int _numindexes;
    private int _xval;
    private int _yval;
    private int _zval;
    private bool _hasstructbitnum;
    private string _formattedname;
    private int _structbitnum = -1;

    public TagNameParser() { }

    public TagNameParser(string tagname)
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
        int numstart = tagname.LastIndexOf('[');
        int numend = tagname.LastIndexOf(']');
        // Ordinal search for the last '.'. With no dot it is -1, so any brackets count.
        int structbitnum = tagname.LastIndexOf(".", System.StringComparison.Ordinal);

        // process array indexes
        if (ExistsNumber(numstart) && ExistsNumber(numend) && numstart > structbitnum)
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

        // process struct bit number which is everything after last '.'
        if (ExistsNumber(structbitnum))
        {
            string bitstr = tagname.Substring(structbitnum + 1);
            // A digit right after the last dot means a bit number; "Word.7" gives BitIndex 7 and
            // HasBitIndex true.
            if (bitstr[0] >= '0' && bitstr[0] <= '9')
            {
                _structbitnum = Convert.ToInt32(tagname.Substring(structbitnum + 1));
                this._hasstructbitnum = true;
            }
        }
        // copy base tagname
        _formattedname = numend == tagname.Length - 1 ? tagname.Substring(0, numstart) : tagname;
    }

    private bool ExistsNumber(int num)
    {
        return (!(num == -1));
    }

    public bool HasPrefix { get { return _global; } }
    public int Dim3Index { get { return _zval; } }
    public int Dim2Index { get { return _yval; } }
    public int Dim1Index { get { return _xval; } }
    public int DimensionCount { get { return _numindexes; } }
    public int BitIndex { get { return _structbitnum; } }
    public string BaseName { get { return _formattedname; } }
    public bool HasBitIndex { get { return _hasstructbitnum; } }
}
