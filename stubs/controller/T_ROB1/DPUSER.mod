MODULE DPUSER
    PERS beaddata bead_main := [20,0,"gun1"];
    PERS beaddata bead_corner{3} := [[8,0.1,"gun1"],[10,0.1,"gun1"],[12,0.1,"gun1"]];
    LOCAL VAR beaddata bead_end;
    TASK PERS equipdata gun2 := [3,FALSE];
    CONST num gap := 5;
ENDMODULE
