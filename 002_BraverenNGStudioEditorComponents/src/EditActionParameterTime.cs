/*
 * Carries one time value as a parameter of an edit action. The value is set once in the
 * constructor and can only be read after that.
 */
using Braveren.PinnacleServices;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class EditActionParameterTime : EditActionParameterBase
    {

        public EditActionParameterTime(double time)
        {
            _time = time;
        }

        public  double Time
        {
            get { return _time; }
        }


        private double _time;



    }

  

}
