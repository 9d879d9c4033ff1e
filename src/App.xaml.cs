using System.Windows;

namespace RoomReservationSystemForOracle
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
