using System.Windows;

namespace Elretra.Tools.Ui.Converters
{
    public class VisibilityConverter
    {
        public VisibilityConverter()
        {
            // With Collapsed as the default, false removes the element from layout unless the
            // parameter asks for Hidden.
            HiddenVisibility = Visibility.Collapsed;
        }
        /// <summary>
        /// the visibility value to use when bValue is false and a sepcial 
        /// "hidden" or "collapsed" string is not found in the parameter string
        /// is passed in by the caller
        /// default is collapsed
        /// cllient may set to override
        /// </summary>
        public Visibility HiddenVisibility { get; set; }


        /// <summary>
        /// True always gives Visible. False gives Hidden or Collapsed when the parameter text names
        /// one of them, and otherwise gives HiddenVisibility.
        /// </summary>
        public Visibility Convert(bool bValue, object parameter)
        {
            if (bValue)
            {
                return Visibility.Visible;
            }

            if (parameter != null)
            {
                // Lowering the text lets "Hidden" and "HIDDEN" match as well.
                var val = parameter.ToString().ToLower();
                if (val == "hidden")
                {
                    return Visibility.Hidden;
                }
                
                if (val == "collapsed")
                {
                    return Visibility.Collapsed;
                }
                
            }
            return HiddenVisibility ;
        }
    }
}
