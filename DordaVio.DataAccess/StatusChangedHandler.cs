/*
 * Plain EventArgs handler signature that carries no data about the status change.
 */
using System;

namespace DordaVio.DataAccess
{
    public delegate void StatusChangedHandler(object sender, EventArgs e);
}
