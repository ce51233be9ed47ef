using System.Windows;
using Application = System.Windows.Application;

namespace lorvonex
{ 
    public partial class App : Application
    {
    }
}
