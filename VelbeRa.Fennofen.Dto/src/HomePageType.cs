/*
 * Home page kinds numbered 0 to 7; Welcomepage and LastVisitedList are aliases sharing 7 and 4.
 */
namespace VelbeRa.Fennofen.Dto
{
    public enum HomePageType
    {
        NoType = 0,
        MyToDo = 1,
        Selection = 2,
        List = 3,
        LastVisited = 4,
        CurrentTimeSheet = 5,
        Tutorial = 6,
        WelcomePage = 7,
        Welcomepage = WelcomePage,
        LastVisitedList = LastVisited,
    }
}
