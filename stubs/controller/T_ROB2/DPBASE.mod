MODULE DPBASE
    RECORD beaddata
        num flow;
        num delay;
        string gun;
    ENDRECORD
    RECORD equipdata
        num pressure;
        bool active;
    ENDRECORD
    PERS beaddata bead_b := [15,0.3,"valve"];
ENDMODULE
