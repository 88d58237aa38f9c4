/*
 * Delegate types for a yes/no check and a void action, each taking one object parameter.
 */
namespace Quarafen.ImageEditor
{
    public  delegate bool CanExecute(object parameter);
    public  delegate void Execute(object parameter);
}
