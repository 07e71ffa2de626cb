/*
 * Names the three modes, View, Create and Edit, in which the dataset editor is opened.
 */
namespace RENVETRO.RealTimeEngine;

public enum DatasetEditorMode
{
    View,
    Create,
    Edit,
}
