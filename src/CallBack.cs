/*
 * Declares a delegate type for callbacks that take two int arguments and return a bool.
 */
namespace WormholeIndexService
{
    public delegate bool CallBack(int hwnd, int lParam);

}
