/*
 * Marks the boss core object whose trigger the controller listens to.
 */
using Architecture.MVC.View;

namespace Gameplay
{
    public class CoreView : BaseView
    {
    }
}
