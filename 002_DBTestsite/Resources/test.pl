use strict;
use warnings;

printf "<p>Hello from Perl %vd</p>\n", $^V;
