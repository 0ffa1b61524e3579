/*
 * Key handler given the key, the row, the column and the shift state, returning a bool.
 */
using System.Windows.Input;

namespace PriroNex
{
    public delegate bool KeyDownDelegate(Key key, int Row, Column Col, bool ShiftPressed);

}
