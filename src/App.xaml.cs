using System.Windows;

namespace SellaRia;

public partial class App : Application
{
}
