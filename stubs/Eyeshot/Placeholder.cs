// Stand-in for devDept Eyeshot (a commercial CAD control that can't be had here).
namespace devDept.Eyeshot
{
}
