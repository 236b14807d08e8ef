/*
 * Plain EventArgs handler signature that carries no data about the setup change.
 */
using System;

namespace DordaVio.DataAccess
{
    public delegate void SetupChangeHandler(object sender, EventArgs e);
}
