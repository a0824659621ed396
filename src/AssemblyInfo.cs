using System.Reflection;
using System.Runtime.InteropServices;
using Resto.Front.Api.Attributes;

// Информация об этой сборке (библиотеке) есть в виде набора следующих атрибутов.
// Чтобы изменить значения этих атрибутов, нужно их изменить здесь.

[assembly: PluginLicense("ZenvoRiaLicense")]

[assembly: AssemblyTitle("Resto.Front.Api.ZenvoRia")]

// Установка ComVisible равным false делает типы в этой сборке невидимыми
// для COM-компонентов.  Если требуется обратиться к типу в этой сборке через COM, установите
// атрибуту ComVisible значение TRUE для этого типа.

[assembly: ComVisible(false)]

// Следующий GUID служит для идентификации библиотеки типов, если этот проект будет видимым для COM
[assembly: Guid("9e91fbbb-82fb-4adf-89b4-e207fd766c9f")]

[assembly: AssemblyConfiguration("Release")]
